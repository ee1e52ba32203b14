/*
 * Tests a 3D camera from the keyboard. Holding Z or X eases the field of view toward 20 or 60.
 * Pressing A turns the camera one way once per press, and holding S turns it the other way every
 * frame.
 */
using UnityEngine;

public class CameraControlTest : MonoBehaviour
{
    [SerializeField]
    private Camera _camera3D;

    private float _zoom = 20.0f;
    private float _smooth = 5.0f;
    private float _normal = 60.0f;
    private float _goodDegs = 10.0f;
    private float _badDegs = -10.0f;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.Z))
        {
            _camera3D.fieldOfView = Mathf.Lerp(_camera3D.fieldOfView, _zoom, Time.deltaTime * _smooth);
        }

        if (Input.GetKey(KeyCode.X))
        {
            _camera3D.fieldOfView = Mathf.Lerp(_camera3D.fieldOfView, _normal, Time.deltaTime * _smooth);
        }

        // The 90 repeated turns add up to 90 * 10 * deltaTime degrees, about 18 degrees at a frame
        // time of 0.02 seconds.
        if (Input.GetKeyDown(KeyCode.A))
        {
            for (var i = 0; i < 90; i++)
            {
                _camera3D.transform.Rotate(0, _goodDegs * Time.deltaTime, 0);
            }
        }

        if (Input.GetKey(KeyCode.S))
        {
            for (var i = 0; i < 90; i++)
            {
                _camera3D.transform.Rotate(0, _badDegs * Time.deltaTime, 0);
            }
        }
    }
}
