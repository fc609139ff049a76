/*
 * Holds the player's view orientation and spins the scene while a session plays. Start waits for
 * the end of the first frame and recenters SteamVR. It then picks the transform to orient (the
 * planetarium lights' parent, or else the main camera's grandparent) and applies the stored
 * vertical angle on x and horizontal angle on z. Each orientation handler runs the same steps:
 * disable Asservissement, update Variables and the label, set the transform if one has been
 * chosen, and re-enable Asservissement only if its toggle is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

public class RotationManager : MonoBehaviour
{
	public Transform Environment;
	private readonly float orientationSpeed = 20f; // degres/sec

	private Transform OrientationTransform;

	public static RotationManager instance;

	/// <summary>
	/// Keeps the first instance; a later one removes only its own component, not its GameObject.
	/// </summary>
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Destroy(this);
		}
	}

	/// <summary>
	/// Running as a coroutine lets it wait for the end of the frame before recentering. Until it
	/// finishes, OrientationTransform is null, so handlers called earlier only store values, and
	/// Start applies them here.
	/// </summary>
	private IEnumerator Start()
	{
        yield return (new WaitForEndOfFrame());
        SteamVR_Recenter.instance.Recenter();

        if (Variables.instance.CurrentEnvironment == Variables.Environment.Planetarium)
		{
            OrientationTransform = PlanetariumLights.Instance.transform.parent;
		}
        else
        {
			OrientationTransform = Camera.main.transform.parent.parent; 
        }

		OrientationTransform.transform.eulerAngles = new Vector3(Variables.instance.VerticalOrientation, 0, Variables.instance.HorizontalOrientation);
	}

	private void Update()
	{
		if (Game.instance.isPlaying)
		{
            if (Variables.instance.CurrentEnvironment == Variables.Environment.Planetarium)
            {
				// Rotate defaults to local space, so each target turns about its own up axis by
				// RotationSpeed degrees per second; a negative speed spins it the other way.
				PlanetariumLights.Instance.transform.parent.Rotate(Vector3.up, Variables.instance.RotationSpeed * Time.deltaTime);
            }
            else
            {
				Environment.Rotate(Vector3.up, Variables.instance.RotationSpeed * Time.deltaTime);
			}
		}
	}

	public void ReverseSpeed()
	{
		 // Negates the value held by the speed slider block; nothing is written to Variables here.
		 UIManagerExercice.instance.SpeedSliderblock.SetValue(-UIManagerExercice.instance.SpeedSliderblock.GetValue());
	 }

	public void SetPlayerVerOrientation(float newVerOrientation)
	{
		Asservissement.instance.DisableAsservissement();
		Variables.instance.VerticalOrientation = newVerOrientation;
		UIManagerExercice.instance.VerticalOrientationText.text = Variables.instance.VerticalOrientation.ToString("F0");
		if (OrientationTransform)
			OrientationTransform.eulerAngles = new Vector3(newVerOrientation, 0, Variables.instance.HorizontalOrientation);
		if (UIManagerExercice.instance.AsservissementToggle.isOn)
			Asservissement.instance.EnableAsservissement();
	}

	public void SetPlayerHorOrientation(float newHorOrientation)
	{
		Asservissement.instance.DisableAsservissement();
		Variables.instance.HorizontalOrientation = newHorOrientation;
		UIManagerExercice.instance.HorizontalOrientationText.text = Variables.instance.HorizontalOrientation.ToString("F0");
		if (OrientationTransform)
			OrientationTransform.eulerAngles = new Vector3(Variables.instance.VerticalOrientation, 0, newHorOrientation);
		if (UIManagerExercice.instance.AsservissementToggle.isOn)
			Asservissement.instance.EnableAsservissement();
	}

	public void IncrementPlayerVertOrientation()
	{
		Asservissement.instance.DisableAsservissement();
		// Each call moves by 20° per second of frame time, about 0.22° at 90 fps, so calling it
		// every frame turns at 20°/s. C# % keeps the sign, so the value wraps within (-360, 360):
		// 359.9 + 0.22 gives about 0.12.
		Variables.instance.VerticalOrientation = (Variables.instance.VerticalOrientation + Time.deltaTime * orientationSpeed) % 360;
		UIManagerExercice.instance.VerticalOrientationText.text = Variables.instance.VerticalOrientation.ToString("F0");
		if (OrientationTransform)
			OrientationTransform.eulerAngles = new Vector3(Variables.instance.VerticalOrientation, 0, Variables.instance.HorizontalOrientation);
		if (UIManagerExercice.instance.AsservissementToggle.isOn)
			Asservissement.instance.EnableAsservissement();
	}

	public void DecrementPlayerVertOrientation()
	{
		Asservissement.instance.DisableAsservissement();
		// Going below 0 stays negative: 0.1 - 0.22 gives -0.12, which the euler assignment accepts
		// as it is.
		Variables.instance.VerticalOrientation = (Variables.instance.VerticalOrientation - Time.deltaTime * orientationSpeed) % 360;
		UIManagerExercice.instance.VerticalOrientationText.text = Variables.instance.VerticalOrientation.ToString("F0");
		if (OrientationTransform)
			OrientationTransform.eulerAngles = new Vector3(Variables.instance.VerticalOrientation, 0, Variables.instance.HorizontalOrientation);
		if (UIManagerExercice.instance.AsservissementToggle.isOn)
			Asservissement.instance.EnableAsservissement();
	}

	public void IncrementPlayerHorOrientation()
	{
		Asservissement.instance.DisableAsservissement();
		Variables.instance.HorizontalOrientation = (Variables.instance.HorizontalOrientation + Time.deltaTime * orientationSpeed) % 360;
		UIManagerExercice.instance.HorizontalOrientationText.text = Variables.instance.HorizontalOrientation.ToString("F0");
		if (OrientationTransform)
			OrientationTransform.eulerAngles = new Vector3(Variables.instance.VerticalOrientation, 0, Variables.instance.HorizontalOrientation);
		if (UIManagerExercice.instance.AsservissementToggle.isOn)
			Asservissement.instance.EnableAsservissement();
	}

	public void DecrementPlayerHorOrientation()
	{
		Asservissement.instance.DisableAsservissement();
		Variables.instance.HorizontalOrientation = (Variables.instance.HorizontalOrientation - Time.deltaTime * orientationSpeed) % 360;
		UIManagerExercice.instance.HorizontalOrientationText.text = Variables.instance.HorizontalOrientation.ToString("F0");
		if (OrientationTransform)
			OrientationTransform.eulerAngles = new Vector3(Variables.instance.VerticalOrientation, 0, Variables.instance.HorizontalOrientation);
		if (UIManagerExercice.instance.AsservissementToggle.isOn)
			Asservissement.instance.EnableAsservissement();
	}
}
