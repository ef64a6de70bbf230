/*
 * Device view actions and the states the device view passes through, from registration to
 * activation, with a fail state at each of those two stages.
 */
namespace Secure.Auth.Suite.Windows.ViewModel
{
    public enum DeviceAction
    {
        Init,
        Settings,
        Begin,
        Reset,
        Sync,
        Activate,
        Back
    }

    public enum DeviceViewState
    {
        NotStarted,
        Info,
        RegisterBegin,
        RegisterProgress,
        RegisterFail,
        ActivateAwait,
        ActivateProgress,
        ActivateFail,
        ActivateComplete
    }
}
