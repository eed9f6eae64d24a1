/// <summary>
/// Holds the module name that Module's constructor passes to its base.
/// </summary>
internal struct Defines
{


public const string ModuleName = "PRINTSERVER";
}
