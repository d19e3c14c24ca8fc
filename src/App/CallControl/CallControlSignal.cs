using System;
using Fenlario.NET.Sdk.DTOs.Events;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;

namespace App.CallControl
{
  /// <summary>
  /// Represents the raw integer signal and value from the device when signal events occur.
  /// </summary>
  internal class CallControlSignal : ICallControlSignal
  {
    private readonly int _signalAsInt;
    private readonly SignalType _type;
    private readonly bool _value;
    private readonly ValueChangeType _valueChangeType;

    /// <summary>
    /// Signal of type <see cref="SignalType"/>.
    /// </summary>
    public SignalType Type => _type;

    /// <summary>
    /// Value (True/False)
    /// </summary>
    public bool Value => _value;

    /// <summary>
    /// Value change type. Indicates whether the value has just changed or is a pulse.
    /// </summary>
    public ValueChangeType ValueChangeType => _valueChangeType;

    public CallControlSignal(int signalAsInt, bool value, HidValueType valueType)
    {
      _signalAsInt = signalAsInt;
      _value = value;
      _valueChangeType = ToValueChangeType(valueType);

      // Signal numbers with no matching SignalType member map to UnknownSignal, while the raw
      // number is kept for ToString so unknown signals can still be told apart.
      if (Enum.IsDefined(typeof(SignalType), _signalAsInt))
        _type = (SignalType)_signalAsInt;
      else
        _type = SignalType.UnknownSignal;
    }

    private ValueChangeType ToValueChangeType(HidValueType valueType)
    {
      // Matches by member name, ignoring case. If the HidValueType name has no ValueChangeType
      // counterpart, TryParse fails and the default ValueChangeType value is returned.
      Enum.TryParse(valueType.ToString(), true, out ValueChangeType eventType);
      return eventType;
    }

    public override string ToString() => Type == SignalType.UnknownSignal ? $"Unknown signal: type: {_signalAsInt}, value: {Value}, valueChangeType: {ValueChangeType}" : $"Signal: type: {Type}, value: {Value}, valueChangeType: {ValueChangeType}";
  }
}
