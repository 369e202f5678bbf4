/*
 * After each successful social login, compares the cloud profile with the local one and offers to
 * preview a newer cloud savegame. In preview it subscribes to Player events that block saving and
 * fix up the loaded level. After a delay it asks whether to replace the local save, wait, or
 * revert. Replace and revert both unsubscribe first, so saving is allowed again before Save or
 * Load runs.
 */
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ProfileLoader : MonoBehaviour
{
  public StringLocale DialogTitle = "Cloud Save";


  [Header("Server check")]
  [Tooltip("Сообщение, показываемое когда на сервере найден более новый профиль. {0} - уровень игрока в профиле, {1} - Дата загрузки профиля")]
  public StringLocale LoadMessage = "There is a newer savegame in the Cloud.\n<color=#FFC923FF>Level {0}, {1}</color>\nDo you wish to preview it? Loading may take some time.";
  public StringLocale LoadConfirm = "Preview";
  public StringLocale LoadRefuse = "Cancel";
  public StringLocale LoadFailedMessage = "Failed to load profile. Try again later by reconnecting to Facebook.";
  public StringLocale LoadFailedOK = "OK.";

  [Header("Pereview Mode")]
  public StringLocale PreviewModeMessage = "Profile loaded in <color=#FFC923FF>Preview Mode</color>. Do you want to replace your current savegame with this profile?";
  public StringLocale PreviewModeReplace = "Replace";
  public StringLocale PreviewModeAskLater = "Wait";
  public StringLocale PreviewModeCancel = "Cancel";

  private int levelOnServer;

  private void Awake()
  {
    SocialManager.OnLogin += ReturnProfileInfo;
  }

  private void OnDestroy()
  {
    SocialManager.OnLogin -= ReturnProfileInfo;
  }

  /// <summary>
  /// A failed login (false) does nothing; only a success asks Player for the uploaded profile info.
  /// </summary>
  private void ReturnProfileInfo(bool _b)
  {
    if (!_b)
      return;
    Player.Current.CheckUploadedProfile(CheckProfileTime);
  }

  private void CheckProfileTime(Player.CloudInfo _info)
  {
    if (_info == null) return;
    // Offers the cloud profile if the local one is new, older, or at a lower level. Example: local
    // level 8 and cloud level 12 triggers the dialog even when the cloud save time is earlier.
    if (Player.Current.IsNewProfile || _info.SaveTime > Player.Current.LastSave || _info.Level > Player.Current.level)
    {
      levelOnServer = _info.Level;
      UIDialog.ShowQueued(DialogTitle, string.Format(LoadMessage, _info.Level, _info.SaveTime.ToString("g")), new UIDialog.ButtonInfo(LoadConfirm, DoLoad, UIDialog.ButtonType.Blue, false), new UIDialog.ButtonInfo(LoadRefuse, null, UIDialog.ButtonType.Red, false));
    }
  }


  private void DoLoad()
  {
    Player.Current.StartCoroutine(loadingRoutine());
  }

  /// <summary>
  /// Saves the local profile before subscribing, so that save still happens before DisabeSaves
  /// starts blocking. It then waits on loading the cloud profile for the current user id.
  /// </summary>
  private IEnumerator loadingRoutine()
  {
    Player.Current.Save(false, false);
    Subscribe();
    yield return Player.Current.Load(Player.Current.UserId);
    // On failure it unsubscribes, reloads with the no-argument Load, and shows the failure dialog
    // after a 3 second CallTimeout.
    if (!Player.Current.Loaded)
    {
      Unsubscribe();
      Player.Current.Load();
      Player.Current.CallTimeout(() =>
        UIDialog.ShowQueued(DialogTitle, LoadFailedMessage, new UIDialog.ButtonInfo(LoadFailedOK, null, UIDialog.ButtonType.Default, false))
      , 3f);
      yield break;
    }
    // Waits 5 seconds after a successful load before asking to replace, giving the player time in
    // preview mode.
    yield return new WaitForSeconds(5.0f);
    ShowReplaceDialog();
  }

  private void ShowReplaceDialog()
  {
    UIDialog.Show(DialogTitle, PreviewModeMessage,
      new UIDialog.ButtonInfo(PreviewModeReplace, DoReplace, UIDialog.ButtonType.Blue),
      new UIDialog.ButtonInfo(PreviewModeAskLater, RemindLater, UIDialog.ButtonType.Default, true),
      new UIDialog.ButtonInfo(PreviewModeCancel, DoRevert, UIDialog.ButtonType.Red));
  }

  private void DoRevert()
  {
    Unsubscribe();
    Player.Current.Load();
  }

  /// <summary>
  /// Shows the replace dialog again after a CallTimeout of 15; the preview subscriptions stay
  /// active in the meantime.
  /// </summary>
  private void RemindLater()
  {
    Player.Current.CallTimeout(ShowReplaceDialog, 15);
  }

  private void DoReplace()
  {
    Unsubscribe();
    Player.Current.Save(false);
  }

  private void Subscribe()
  {
    Player.CanSave += DisabeSaves;
    Player.OnLoaded += OnLoaded;
  }

  private void Unsubscribe()
  {
    Player.CanSave -= DisabeSaves;
    Player.OnLoaded -= OnLoaded;
  }

  /// <summary>
  /// If the loaded player is not the current one, this handler removes itself from OnLoaded only;
  /// the CanSave handler stays subscribed. For the current player, a level of exactly 1 is raised
  /// to the server level seen in the dialog, e.g. 1 becomes 12.
  /// </summary>
  private void OnLoaded(Player _player, bool _b)
  {
    if (!_player.IsCurrent())
    {
      Player.OnLoaded -= OnLoaded;
      return;
    }

    if(_player.level < levelOnServer && _player.level == 1)
    {
      _player.level = levelOnServer;
    }
  }

  /// <summary>
  /// Forces the ref flag to false, so while subscribed every CanSave query from Player reports that
  /// saving is not allowed.
  /// </summary>
  static void DisabeSaves(ref bool _canSave)
  {
    _canSave = false;
  }

}
