/// <summary>
/// Sort direction and key kind: string, integer or float, each ascending or descending.
/// </summary>
public enum SortOrder
{
	AscendingString,
	DesendingString,
	AscendingInt,
	DesendingInt,
	AscendingFloat,
	DesendingFloat,
}
