namespace Esir.Api.Alerts;

/// <summary>
/// Kind of message NumericKeypadInput shows under its input. Eror is the spelling the keypad
/// reads and Error the one Pin sets; both are the same value.
/// </summary>
public enum AlertType
{
    Information,
    Success,
    Warning,
    Error,
    Eror = Error
}
