using System;
using UnityEngine;

/// <summary>
/// A float shared through an asset, such as the player's health. Value starts at zero until Reset
/// or Set; every change raises onValueChanged with the new value first, then the old one.
/// </summary>
[CreateAssetMenu(fileName = "FloatVariable", menuName = "Variables/Float Variable")]
public class FloatVariable : ScriptableObject
{
    public delegate void ValueChanged(float newValue, float oldValue);

    public ValueChanged onValueChanged;

    [SerializeField] private float _initialValue;

    [NonSerialized] private float _value;

    public float Value => _value;

    public void Set(float value)
    {
        float oldValue = _value;
        _value = value;
        onValueChanged?.Invoke(_value, oldValue);
    }

    public void Add(float amount)
    {
        Set(_value + amount);
    }

    public void Subtract(float amount)
    {
        Set(_value - amount);
    }

    /// <summary>
    /// Back to the starting value set on the asset.
    /// </summary>
    public void Reset()
    {
        Set(_initialValue);
    }
}
