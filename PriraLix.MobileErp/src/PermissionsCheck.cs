/*
 * Checks and requests runtime permissions through the Plugin.Permissions CrossPermissions API,
 * showing translated error dialogs through App.INSTANCE when a permission is refused. Each
 * per-feature check (location, phone, camera, photos) reads the status of the first entry of a
 * one-element permission array and requests it only when it is not already granted; camera and
 * photos share checkPeripheralPermissionAsync. On Android, CheckPermissionAtStart first asks for
 * the required list and closes the app if that fails, then, unless requiredOnly is set, asks for
 * the optional list. The static firstRequest flag and a stored preference together decide whether
 * the explanation dialog appears, and Reset sets the flag back to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
  public class PermissionsCheck
  {
    public const String locationErrorMsg = "location_has_no_permission";
    public static async Task<bool> CheckLocationPermissionsAsync()
    {
      // A request happens only when the status is not already granted, and the first entry of the
      // returned dictionary decides the outcome.
      if(await CrossPermissions.Current.CheckPermissionStatusAsync(locationPermission[0])!=PermissionStatus.Granted)
      { //location disabled
        bool denied = (await CrossPermissions.Current.RequestPermissionsAsync(locationPermission)).FirstOrDefault().Value != PermissionStatus.Granted;
        // On UWP a granted answer is confirmed by reading the status again before it is trusted.
        if (Device.RuntimePlatform == Device.UWP && !denied)
          denied = await CrossPermissions.Current.CheckPermissionStatusAsync(locationPermission[0]) != PermissionStatus.Granted;
        if(denied)
        {
          await App.INSTANCE.ShowErrorAndWait(locationErrorMsg.translateDictKey(), true);
          return false;
        }
        // Listening starts only right after a fresh grant; when the permission was already
        // granted, the method returns true without starting it here.
        DependencyService.Get<PriraLix.MobileErp.ISystemMethods>().StartToListenLocationChanges();
      }
      return true;
    }
    /// <summary>
    /// Built lazily and reused; index 0 is used for the status check and the whole array for the
    /// request. The other permission arrays below follow the same pattern.
    /// </summary>
    static Permission[] locationPermission
    {
      get
      {
        if(_locationPermission == null)
          _locationPermission = new Permission[] { Permission.Location };
        return _locationPermission;
      }
    }
    static Permission[] _locationPermission;
    private const String phoneErrorMsg = "call_has_no_permission";
    public static async Task<bool> CheckCallPermissionAsync()
    {
      if(await CrossPermissions.Current.CheckPermissionStatusAsync(callPermission[0])!=PermissionStatus.Granted)
      {
        if((await CrossPermissions.Current.RequestPermissionsAsync(callPermission)).FirstOrDefault().Value != PermissionStatus.Granted)
        {
          Logger.AddMessageToLog("Trying to call with disabled phone permission", true, false, true);
          String message = phoneErrorMsg.translateDictKey();
          // On iOS a second translated sentence is appended after a space.
          if (Device.RuntimePlatform == Device.iOS)
            message += " " + "enable_ios_permissions_explaination".translateDictKey();
          await App.INSTANCE.ShowErrorAndWait(message, true);
          return false;
        }
      }
      return true;
    }
    static Permission[] callPermission
    {
      get
      {
        if (_callPermission == null)
          _callPermission = new Permission[] { Permission.Phone };
        return _callPermission;
      }
    }
    static Permission[] _callPermission;
    private const String cameraErrorMsg = "camera_has_no_permission";
    public static async Task<bool> CheckCameraPermissionAsync()
    {
      return await checkPeripheralPermissionAsync(cameraPermission, cameraErrorMsg.translateDictKey());
    }
    static Permission[] cameraPermission
    {
      get
      {
        if (_cameraPermission == null)
          _cameraPermission = new Permission[] { Permission.Camera };
        return _cameraPermission;
      }
    }
    static Permission[] _cameraPermission;
    private const String photosErrorMsg = "photos_has_no_permission";
    public static async Task<bool> CheckPhotosPermissionAsync()
    {
      // On UWP photo access always reports true without any check or request.
      if(Device.RuntimePlatform==Device.UWP)
        return true;
      return await checkPeripheralPermissionAsync(photoPermission, photosErrorMsg.translateDictKey());
    }
    static Permission[] photoPermission
    {
      get
      {
        if (_photoPermission == null)
          _photoPermission = new Permission[] { Permission.Photos };
        return _photoPermission;
      }
    }
    static Permission[] _photoPermission;
    static async Task<bool> checkPeripheralPermissionAsync(Permission[] permissions,String message)
    {
      // A null array yields false with no request, log entry or dialog.
      if(permissions==null)
        return false;
      if(await CrossPermissions.Current.CheckPermissionStatusAsync(permissions[0])!=PermissionStatus.Granted)
      {
        if((await CrossPermissions.Current.RequestPermissionsAsync(permissions)).FirstOrDefault().Value != PermissionStatus.Granted)
        {
          // The marker text is added to the log only when the user message is null or empty;
          // otherwise an empty string is appended.
          string msg = String.IsNullOrEmpty(message) ? "!!! The user message is empty!!!" : String.Empty;
          Logger.AddMessageToLog("Trying to use " + permissions[0].ToString() + " with disabled permission. " + msg, true, false, true);
          String usageMessage = message;
          if (Device.RuntimePlatform == Device.iOS)
            usageMessage += " " + "enable_ios_permissions_explaination".translateDictKey();
          await App.INSTANCE.ShowErrorAndWait(usageMessage, true);
          return false;
        }
      }
      return true;
    }

    const string permissionsExplanationDisplayed = "permissionsExplanationDisplayed";

    internal static void CheckPermissionAtStart(bool requiredOnly = false)
    {
      // Only Android runs the startup check; other platforms return at once.
      if (Device.RuntimePlatform != Device.Android)
        return;
      // Runs on a background task, waits 500 ms, then moves back to the main thread, where the
      // dialogs are shown.
      Task.Run(async () =>
      {
        await Task.Delay(500);
        Device.BeginInvokeOnMainThread(async () =>
        {
          if (App.INSTANCE == null)
            return;
          try
          {
            bool result = await askPermissionsAsync(true);
            // A refused required pass closes the app. The optional pass runs only after a
            // successful required pass, and its result is not used.
            if (!result)
            {
              App.INSTANCE.CloseApp(false);
              return;
            }
            else if (!requiredOnly)
              result = await askPermissionsAsync(false);
          }
          catch (Exception ex)
          {
            // Exceptions are logged and not rethrown, so the app stays open.
            Logger.AddErrorToLog(ex, false);
          }
        });
      });
    }

    /// <summary>
    /// Cleared by showPermissionsExplanationAsync after its first run; only Reset sets it back to
    /// true.
    /// </summary>
    static bool firstRequest = true;

    internal static async Task<bool> askPermissionsAsync(bool isRequired)
    {
      try
      {
        // Waits for App.INSTANCE for up to two 500 ms delays (1 s in total) before giving up with
        // false.
        if (App.INSTANCE == null)
          await Task.Delay(500);
        if (App.INSTANCE == null)
          await Task.Delay(500);
        if (App.INSTANCE == null)
          return false;
        List<Permission> requestList = await permissionsToRequest(isRequired);
        // When nothing is missing, the method returns true without showing any dialog.
        if (requestList.Count == 0)
          return true;
        bool need2Explaintion = false;
        // The loop stops at the first permission for which a rationale should be shown.
        foreach (var per in requestList)
        {
          if (need2Explaintion)
            break;
          need2Explaintion = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(per);
        }
        // Without a rationale, permissions are requested one at a time by requestPermissionsAsync,
        // which also shows the explanation while firstRequest is set.
        if (need2Explaintion == false)
        {
          bool result = await requestPermissionsAsync(requestList, isRequired);
          if (isRequired && result == false)
            return false;
          if (requestList.Contains(Permission.Location) && await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) == PermissionStatus.Granted)
            DependencyService.Get<ISystemMethods>().StartToListenLocationChanges();
          return true;
        }
        // With a rationale, the optional pass shows the explanation only on the first request, and
        // the required pass first goes through requestPermissionsAsync; both then request the
        // whole list again in one call.
        if (firstRequest && !isRequired)
          await showPermissionsExplanationAsync(isRequired);

        if (isRequired && await requestPermissionsAsync(requestList, isRequired) == false)
          return false;

        var request = await CrossPermissions.Current.RequestPermissionsAsync(requestList.ToArray());

        if (request != null)
        {
          if (request.Any((c) => c.Value != PermissionStatus.Granted))
          {
            var notifyPermissions = request == null ? null : request.Where((c) => c.Value != PermissionStatus.Granted).Select((c) => c.Key);
            string notificationPermissionss = string.Join(", ", notifyPermissions);

            Logger.AddMessageToLog("Folowing permissions were not granted: " + notificationPermissionss, true, false, true);
          }
        }
        // If the result has no Location entry, the indexer throws, and the catch below turns that
        // into false.
        if (requestList.Contains(Permission.Location) && request[Permission.Location] == PermissionStatus.Granted)
        {
          DependencyService.Get<ISystemMethods>().StartToListenLocationChanges();
        }
        return true;
      }
      catch (Exception ex)
      {
        Logger.AddErrorToLog(ex, false);
        return false;
      }
    }

    private static async Task<bool> requestPermissionsAsync(List<Permission> requestList, bool isRequired)
    {
      // For the required pass, when RemovePopup returns false while navigation is in progress,
      // RemovePopup is tried once more after 100 ms.
      if (isRequired && !App.INSTANCE.RemovePopup() && App.INSTANCE.NavigationInProgress)
      {
        await Task.Delay(100);
        App.INSTANCE.RemovePopup(); 
      }
      await showPermissionsExplanationAsync(isRequired);

      foreach (var item in requestList)
      {
        if(await CrossPermissions.Current.CheckPermissionStatusAsync(item) == PermissionStatus.Granted)
          continue;
        // Phone is skipped when the device reports that it cannot call.
        if (item == Permission.Phone && !DependencyService.Get<ISystemMethods>().CanCall)
          continue;
        Exception ex = null;
        Dictionary<Permission, PermissionStatus> ans = null;         
        try { ans = await CrossPermissions.Current.RequestPermissionsAsync(item); }
        catch (Exception e) { ex = e; }
        if (ex != null)
          Logger.AddErrorToLog(ex, false);
        if (isRequired)
        {
          // For required permissions, an exception, a null or empty answer, or a non-granted first
          // entry all fail the pass. Storage is shown as "storage_label" and any other permission
          // as "phone_label". Optional failures are ignored, and the loop moves on.
          if (ex != null || ans == null || ans.Count == 0 || ans.FirstOrDefault().Value != PermissionStatus.Granted)
          {
            String permissionKind = item == Permission.Storage ? "storage_label" : "phone_label";
            await App.INSTANCE.ShowErrorAndWait(String.Format(Translate.getTranslation("required_permission_not_granted_error"), permissionKind.translateDictKey()), true);
            return false;
          }
        }
        ex = null;
        ans = null;
      }
      return true;
    }

    private static async Task showPermissionsExplanationAsync(bool isRequired)
    {
      // In the optional pass, a stored preference value shows that the explanation was already
      // displayed, so the flag is cleared; the required pass ignores the preference.
      if (!isRequired && !String.IsNullOrEmpty(Preference.GetValue(permissionsExplanationDisplayed)))
        PermissionsCheck.firstRequest = false;

      // The dialog appears only while firstRequest is true, and the flag is cleared afterwards
      // whatever happened; the optional pass also stores "true" in the preference.
      if (PermissionsCheck.firstRequest && App.INSTANCE != null)
        await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("permission_request_explanation"), true);
      if (!isRequired)
        Preference.UpdateValue(permissionsExplanationDisplayed, "true");
      firstRequest = false;
    }

    private static async Task<List<Permission>> permissionsToRequest(bool isRequired)
    {
      List<Permission> requestList = new List<Permission>();
      // Required pass uses requiredPermissions, optional pass uses appPermissionsList; only
      // entries not yet granted are returned.
      List<Permission> originalList = isRequired ? requiredPermissions : appPermissionsList;
      foreach (Permission per in originalList)
      {
        if (await CrossPermissions.Current.CheckPermissionStatusAsync(per) != PermissionStatus.Granted)
          requestList.Add(per);
      }

      return requestList;
    }

    /// <summary>
    /// The optional list holds Location only.
    /// </summary>
    static List<Permission> appPermissionsList = new List<Permission>()
    { Permission.Location };

    private static List<Permission> requiredPermissions
    {
      get
      {
        // Built once. Phone is added only when sm.CanCall is true and the platform is iOS or
        // CheckOSVersion(10, 0) returns false. For example, on Android with CheckOSVersion(10, 0)
        // returning true the list stays empty, so the required pass returns true at once.
        if (_requiredPermissions == null)
        {
          ISystemMethods sm = DependencyService.Get<ISystemMethods>();
          _requiredPermissions = new List<Permission>();

          if (sm.CanCall)
          {
            if (Device.RuntimePlatform == Device.iOS || !sm.CheckOSVersion(10, 0))
              _requiredPermissions.Add(Permission.Phone);
          }
        }
        return _requiredPermissions;
      }
    }

    private static List<Permission> _requiredPermissions;

    /// <summary>
    /// Only the flag is reset; the stored preference stays, so the optional pass still skips the
    /// explanation.
    /// </summary>
    public static void Reset()
    {
      PermissionsCheck.firstRequest = true;
    }
  }
}
