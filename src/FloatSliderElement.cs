/*
 * Binds a slider, a value label and a reset button into one setting row. Setup fills in the name,
 * range and default value. Each value change updates the label, enables reset only when the value
 * differs from the default, and forwards the value to the caller's delegate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FloatSliderElement : MonoBehaviour
{
	public Text nameLabel;
	public Text valueLabel;
	public Slider slider;
	public Button resetButton;

	public float defaultValue;
	public float displayMultiplier;
	public string valueFormat = "N0";

	Action<float> valueChangedDelegate;

	void OnEnable()
	{
		slider.onValueChanged.AddListener(OnSliderValueChange);
		resetButton.onClick.AddListener(ResetValue);
	}

	void OnDisable()
	{
		// RemoveAllListeners also drops any listeners added to these controls elsewhere.
		slider.onValueChanged.RemoveAllListeners();
		resetButton.onClick.RemoveAllListeners();
	}

	public void Setup(string name, float displayMultiplier, float defaultValue, float minValue, float maxValue, Action<float> onValueChange)
	{
		nameLabel.text = name;
		this.displayMultiplier = displayMultiplier;
		this.defaultValue = defaultValue;

		slider.minValue = minValue;
		slider.maxValue = maxValue;
		// The range is set before the value, so the default is clamped into it. The delegate is
		// assigned afterward, so this assignment never reports the default to the new delegate.
		slider.value = defaultValue;

		valueChangedDelegate = onValueChange;
	}

	public void SetValue(float value)
	{
		// Set without the slider's event, so the handler runs once, with the clamped value.
		slider.SetValueWithoutNotify(value);
		OnSliderValueChange(slider.value);
	}

	void OnSliderValueChange(float value)
	{
		// With displayMultiplier 100 and value 0.25, the label reads "25" under the default N0
		// format.
		valueLabel.text = (value * displayMultiplier).ToString(valueFormat);

		resetButton.interactable = value != defaultValue;

		valueChangedDelegate?.Invoke(value);
	}

	void ResetValue()
	{
		// Goes through slider.value so the change event runs the usual handler and reports the
		// default.
		slider.value = defaultValue;
	}
}
