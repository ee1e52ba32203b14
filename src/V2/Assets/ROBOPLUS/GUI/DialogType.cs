/// <summary>
/// Steps of DialogRootWindow, in the order ManagingWindow adds them: a step moves on by the difference of two values.
/// </summary>
public enum DialogType
{
	manage_Start,
	manage_SelectPort,
	manage_SelectBaudrate,
	manage_SearchIsInProgress,
	manage_UpdateIsNotAvailable,
	manage_UpdateIsAvailable,
	manage_UpdateIsInProgress,
	manage_Complete,
	manage_StartTest,

	recovery_Start,
	recovery_SelectProduct,
	recovery_Information,
	recovery_SelectPort,
	recovery_Information2,
	recovery_CheckInformation,
	recovery_RestorationIsInProgress,

	selfcheck_Start,

	calibration_Start,
}
