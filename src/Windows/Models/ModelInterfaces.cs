/*
 * ISharedAction gives views the IRP client, profiles, the current account and the device
 * attributes, plus navigation, account update and sync. ISharedService reports the end of an
 * authentication flow as completed, cancelled or failed.
 */
using IRP;
using Secure.Auth.Suite.Common.Models.Data;
using Secure.Auth.Suite.Windows.ViewModel;
using System;
using System.Collections.Generic;

namespace Secure.Auth.Suite.Windows.Models
{
    public interface ISharedAction
    {
        Client GetIrpClient();
        List<Profile> GetProfiles();
        AccountModel GetCurrentAccount();
        DeviceAttribute GetDeviceAttributes();
        void UpdateCurrentAccount(AccountModel account);
        void Navigate(ViewStates currentState, object model = null);
        void OpenAuthModel(object sender, bool showHomeScreen = false);
        void SyncAccount();
    }

    internal interface ISharedService
    {
        void OnAuthenticationCompleted(AccountModel account);
        void OnCancelled();
        void OnError(Exception exception);
    }
}
