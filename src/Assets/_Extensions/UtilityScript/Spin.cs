/*
 * Spins the object at a set number of turns per second, through its rigidbody in FixedUpdate when
 * Start found one, otherwise through its transform every frame.
 */
using UnityEngine;

public class Spin : CachedComponentBase
{
	private Rigidbody _rigidBody;
	public Vector3 rotationsPerSecond = new Vector3(0f, 0.1f, 0f);

	// Use this for initialization
	private void Start()
	{
		this._rigidBody = rigidbody;
	}

	// Update is called once per frame
	private void Update()
	{
		if (this._rigidBody == null)
		{
			this.ApplyDelta(Time.deltaTime);
		}
	}

	private void FixedUpdate()
	{
		if (this._rigidBody != null)
		{
			this.ApplyDelta(Time.deltaTime);
		}
	}

	public void ApplyDelta(float delta)
	{
		// Converts turns to degrees: the default 0.1 turns per second over a 0.02 s step gives
		// 0.72 degrees.
		delta *= 360f;

		Quaternion rot = Quaternion.Euler(rotationsPerSecond * delta);
		if (this._rigidBody == null)
		{
			this.CachedTransform.rotation = this.CachedTransform.rotation * rot;
		}
		else
		{
			this._rigidBody.MoveRotation(this._rigidBody.rotation * rot);
		}
	}
}
