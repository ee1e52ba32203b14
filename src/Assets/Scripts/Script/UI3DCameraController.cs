/*
 * Orbits camera3D around target, raised by height, using spherical coordinates. Radius sets the
 * distance, _polar the horizontal angle and _elevation the vertical angle. Drag, scroll and slider
 * handlers change one coordinate, then call Refresh. Refresh converts the coordinates to a
 * Cartesian offset, places the camera and aims it at the target point. The two sliders show height
 * and radius as values from 0 to 1.
 */
using UnityEngine;

public class UI3DCameraController : MonoBehaviour
{
  public float maxHeight = 10f;
  public float dragSpeed = 1f;
  public float radius = 8.0f;
  public float radiusMin = 1;
  public float radiusMax = 15;
  public float boundraryOffset = 0.05f;
  public Camera camera3D;
  public Transform target;
  public float height = 0;

  public bool halfOrFull = false;

  Vector3 _outputPos;
  bool    _isHovered = false;
  Vector3 _prevPos;

  float _halfPI = Mathf.PI/2;
  float _polar = -1.5707964f;
  float _elevation = 0.5183628f;

  bool _isForward = true;

  protected Vector3 _TargetPosition
  {
    get {
      return target.position + Vector3.up * height;
    }
  }

  public void OnScroll(float mount)
  {
    if (mount != 0) {
      // Scroll is scaled by the middle of the radius range. For example, with limits 1 and 15 a
      // scroll of 0.1 pulls the camera in by 0.8 before clamping.
      var mag = (radiusMin + radiusMax) * 0.5f;
      radius -= mount * mag;
      radius = Mathf.Clamp(radius, radiusMin, radiusMax);
      UpdateRadiusSlider(radius);
    }
    
    Refresh();
  }

  public void OnDrag( Vector2 dragMount )
  {
    // At dragSpeed 1, a drag of 300 pixels turns the camera by one radian.
    float fTurnSpeed = dragMount.x / 300.0f * dragSpeed;
    float fScrollSpeed = dragMount.y / 300.0f * dragSpeed;

    _polar -= fTurnSpeed;
    _elevation -= fScrollSpeed;
    // halfOrFull allows elevation on both sides of the horizon; otherwise it stays above it.
    // Either way it is kept boundraryOffset short of the limits, so an offset of 0.05 gives about
    // 0.05 to 1.52 in the upper-only case.
    if (halfOrFull) {
      _elevation = Mathf.Clamp(_elevation, -_halfPI + boundraryOffset, _halfPI - boundraryOffset);
    } else {
      _elevation = Mathf.Clamp(_elevation, boundraryOffset, _halfPI - boundraryOffset);
    }

    Refresh();
  }

  public void OnUpDownKey(float mount)
  {
    heightSlider.sliderValue += mount;
  }

  public void OnClickZoomIn()
  {
    OnScroll(0.01f);
  }

  public void OnClickZoomOut()
  {
    OnScroll(-0.01f);
  }

  public void OnClickCameraUp()
  {
    OnUpDownKey(0.01f);
  }

  public void OnClickCameraDown()
  {
    OnUpDownKey(-0.01f);
  }

  public void ChangeCameraHeight(float heightScale)
  {
    // A slider value of 0.5 gives height 0, while 0 and 1 give -5 and 5 for maxHeight 10.
    height = maxHeight * (heightScale - 0.5f);
    Refresh();
  }

  public void ChangeCameraZoom(float zoomScale)
  {
    // Maps 0..1 linearly onto radiusMin..radiusMax; for example, 0.5 gives 8 with limits 1 and 15.
    radius = (radiusMax - radiusMin) * zoomScale + radiusMin;
    Refresh();
  }

  public UISlider heightSlider;
  public UISlider distanceSlider;

  public void UpdateRadiusSlider(float radius)
  {
    this.radius = radius;
    // The value is written with ignoreCallback raised. For example, radius 8 shows as (8-1)/14 =
    // 0.5.
    distanceSlider.ignoreCallback = true;
    distanceSlider.sliderValue = (radius - radiusMin)/(radiusMax - radiusMin);
    distanceSlider.ignoreCallback = false;
  }

  public void UpdateHeightSlider(float height)
  {
    this.height = height;
    heightSlider.ignoreCallback = true;
    heightSlider.sliderValue = (height + maxHeight * 0.5f)/maxHeight;
    heightSlider.ignoreCallback = false;
  }

  public void ResetCameraPosition()
  {
    _polar = -1.5707964f;
    _elevation = 0.5183628f;
    Refresh();
  }

  public void Refresh()
  {
    SphericalToCartesian(radius, _polar, _elevation, out _outputPos );
    camera3D.transform.position = _outputPos + _TargetPosition;
      Vector3 axis = _isForward ? Vector3.up : Vector3.down;
      camera3D.transform.LookAt(_TargetPosition, axis);
  }

  public static void SphericalToCartesian(float radius, float polar, float elevation, out Vector3 outCart)
  {
    float a = radius * Mathf.Cos(elevation);
    outCart.x = a * Mathf.Cos(polar);
    outCart.y = radius * Mathf.Sin(elevation);
    outCart.z = a * Mathf.Sin(polar);
  }

  public static void CartesianToSpherical(Vector3 cartCoords, out float outRadius, out float outPolar, out float outElevation)
  {
    // A zero x becomes the smallest float so the division cannot be by zero. Atan alone covers
    // only half the circle, so pi is added for negative x.
    if (cartCoords.x == 0) cartCoords.x = float.Epsilon;
    outRadius = Mathf.Sqrt((cartCoords.x * cartCoords.x) + (cartCoords.y * cartCoords.y) + (cartCoords.z * cartCoords.z));
    outPolar = Mathf.Atan(cartCoords.z / cartCoords.x);
    if (cartCoords.x < 0)
      outPolar += Mathf.PI;
    outElevation = Mathf.Asin(cartCoords.y / outRadius);
  }
}
