namespace Esir.Api;

/// <summary>
/// Wraps up nullable enum values in a class that will be passed around NetParser. Serialization of enums is painful
/// for unknown reasons.
/// <see href="//www.codeproject.com/Answers/908347/pass-an-enum-from-v8-net-to-a-javascript-function"/>
/// </summary>
public class EsirLicenceStateEnumWrapper
{
    public EsirLicenceState? EsirLicenceStateEnum { get; set; }

    /// <summary>
    /// Leaves the state null, which displays as empty text.
    /// </summary>
    public EsirLicenceStateEnumWrapper()
    {

    }

    public EsirLicenceStateEnumWrapper(EsirLicenceState esirLicenceState)
    {
        EsirLicenceStateEnum = esirLicenceState;
    }

    /// <summary>
    /// Null gives an empty string; any EsirLicenceState value not listed throws
    /// NotSupportedException, so a new member needs a text here.
    /// </summary>
    public string EsirLicenceStateText => EsirLicenceStateEnum switch
    {
        null => string.Empty,
        EsirLicenceState.Expired => "Istekla",
        EsirLicenceState.Expiring => "Ističe",
        EsirLicenceState.NotAssigned => "Nedodeljena",
        EsirLicenceState.Valid => "Validna",
        _ => throw new NotSupportedException(),
    };
}
