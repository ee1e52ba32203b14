/// <summary>
/// Flags of the functions a product supports; All is 15, the four bits combined.
/// </summary>
[System.Flags]
public enum FunctionMask
{
	ManagementAndTest = 1,
	Recovery = 2,
	SelfChecklist = 4,
	DynamixelCalibration = 8,
	All = ManagementAndTest | Recovery | SelfChecklist | DynamixelCalibration,
}
