/*
 * Singleton that sets the filter material's alpha from a percentage-style opacity value.
 */
using UnityEngine;

public class OpacityManager : MonoBehaviour
{

	public Material OpacityFilterMaterial;
	public Color FilterColor;

	public static OpacityManager instance;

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

	public void SetOpacity(float newValue)
	{
		// Log base 200 of twice newValue: 100 gives 1, 50 about 0.87, and 0.5 gives 0.
		float alphaValue = Mathf.Log(200.0f * (newValue / 100.0f), 200.0f);
		OpacityFilterMaterial.color = new Color(FilterColor.r, FilterColor.g, FilterColor.b, alphaValue);
	}
}
