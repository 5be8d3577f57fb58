/*
 * Runs once per frame to keep an embedded web page in step with the game. Each tick it drains the
 * commands the page queued and advances the power logic. About once a second it sends the HUD
 * button's visibility and the Layout bar's text, and while the panel is open it re-reads and
 * resends the defense view on the same cadence. Page commands route to repair, remove, install,
 * power and setting actions; each reports a status toast, refreshes an open panel and, for defense
 * actions, resyncs the Layout bar. A send the page refuses is not recorded as sent, so a later
 * tick retries it, and a Ready from a reloaded page clears every sent record so all state goes out
 * again.
 */
using DefenseManager.Core;
using ExiledToolkit;
using UnityEngine;
using static DefenseManager.Core.DefenseRun;
using static DefenseManager.Core.OutcomeMessage;
using static DefenseManager.Core.Presence;
using static DefenseManager.Core.Texts;

namespace DefenseManager.Adapters;

// Drives the defense panel and the Layout bar from the game's update tick.
internal sealed class DefenseSession{
    private readonly GameDefenses _game;
    private readonly PowerSession _power;
    private readonly WebPage      _page;
    private readonly PanelConfig  _config;
    /// <summary>
    /// Set only through UseControls; the default value means no hotkey, and KeyName then sends an
    /// empty name.
    /// </summary>
    private KeyCode _panelKey;
    private bool    _isLayoutBarEnabled;
    private readonly Action<string> _log;
    private readonly Func<bool> _isInLayout;
    private readonly Func<DefenseRead> _read;
    private readonly Func<bool> _isPanelKeyDown;
    private static readonly Func<bool> IsTyping = () => Typing.IsActive;
    private float _nextRefreshAt;
    /// <summary>
    /// The last HUD visibility the page accepted; null forces the next live check to send, which
    /// UseControls and Ready rely on because the key name travels with it.
    /// </summary>
    private bool? _sentLive;
    /// <summary>
    /// Tracked apart from _sentLive so the log line appears on each change even when the page
    /// refuses the send.
    /// </summary>
    private bool? _loggedLive;
    private bool _isOpen;
    private bool _hasSentLayout;
    /// <summary>
    /// A null view is a real value meaning no Layout bar, so _hasSentLayout tells "sent null" apart
    /// from "never sent".
    /// </summary>
    private string? _sentLayout;
    private bool _wasInLayout;
    private bool _hasReportedLayoutFailure;
    private bool _hasReportedPowerFailure;
    private static string FailedStatus => Failed.Pick(GameLanguage.IsChinese());
    private readonly ViewDelta _delta=new();
    /// <summary>
    /// Resend empties this so PushView cannot skip the next view as unchanged.
    /// </summary>
    private string _shownView="";
    /// <summary>
    /// The first live check waits until the clock reaches 0.25 s; SendLive then steps it by
    /// RefreshSeconds.
    /// </summary>
    private float _nextLiveCheckAt=LiveCheckOffset;
    private const float RefreshSeconds=1f;
    private const float LiveCheckOffset=.25f;

    public DefenseSession(
        GameDefenses game,
        PowerSession power,
        WebPage      page,
        PanelConfig  config,
        Action<string> log){
        this._game=game;
        this._power=power;
        this._page=page;
        this._config=config;
        this._log=log;
        _isInLayout=game.IsInLayout;
        _read=game.Read;
        // The lambda reads _panelKey when it is called, so a key set later through UseControls
        // applies without rebuilding it.
        _isPanelKeyDown=()=>Input.GetKeyDown(_panelKey);
    }

    public void UseControls(KeyCode panelKey,bool isLayoutBarEnabled){
        _panelKey=panelKey;
        _isLayoutBarEnabled=isLayoutBarEnabled;
        // The button payload carries the key name, so clearing the sent state resends it on the
        // next live check.
        _sentLive=null;
    }

    public void Update(){
        var now=Clock.Now();
        _page.KeepInstalled(now);
        while(PageMessages.TryTake(out var command))HandleSafely(command);
        UpdatePower(now);
        // The live check runs about once a second; between checks the Layout bar is resynced only
        // when layout mode was entered or left.
        if(now>=_nextLiveCheckAt){
            SendLive(now);
            SyncLayout();
        } else {
            if(HasLayoutOpenedOrClosed())SyncLayout();
        }
        // The hotkey is checked only when a key is set or the panel is open;
        // anyKeyDown gates it so the typing context is not read every frame.
        if((_panelKey!=default||_isOpen)&&Input.anyKeyDown
            &&Hotkey.Fires(
                _panelKey!=default,
                _isPanelKeyDown,
                IsTyping)){Toggle();return;}
        if(!_isOpen)return;
        // anyKeyDown is tested first so the Escape lookup runs only on frames with a key press.
        if(Input.anyKeyDown&&Input.GetKeyDown(KeyCode.Escape)){Close();return;}
        // Every ReadView pushes _nextRefreshAt forward, so a view read for Open or for a command
        // also delays this refresh by a second.
        if(now>=_nextRefreshAt)PushView();
    }

    private void UpdatePower(float now){
        try{_power.Update(now,_isInLayout);}
        catch(Exception ex){
            if(!_hasReportedPowerFailure)_log($"power pass failed (reported once): {ex}");
            _hasReportedPowerFailure=true;
        }
    }

    // One bad command cannot leave the rest of the queue unread.
    private void HandleSafely(PageCommand command){
        try{Handle(command);}
        catch(Exception ex){_log($"page command {command} failed: {ex}");}
    }

    private void Handle(PageCommand command){
        switch(command){
            case PageCommand.Toggle:    Toggle();                                                                                 break;
            case PageCommand.Close:     Close();                                                                                  break;
            case PageCommand.RepairAll: Press("repair all",   ()=>RepairAll(_game));  break;
            case PageCommand.RepairRow r: Press($"repair row {r.Row}", ()=>RepairRow(_game,r.Row));                                            break;
            case PageCommand.ClearBroken: Press("clear all broken",   ()=>ClearBroken(_game)); break;
            case PageCommand.Repair r:  Press($"repair {r.DefenseId}", ()=>Repair(_game,r.DefenseId));                           break;
            case PageCommand.Remove r:  Press($"remove {r.DefenseId}", ()=>Remove(_game,r.DefenseId));                 break;
            case PageCommand.Install i: Press($"install {i.ConfigId} on {i.Square}", ()=>Install(_game,i.Square,i.ConfigId));   break;
            case PageCommand.Power p:   PressPower(PowerTarget.Defense,p.DefenseId,p.Mode);                        break;
            case PageCommand.PowerType p:PressPower(PowerTarget.Type,p.DefenseId,p.Mode);                          break;
            case PageCommand.Setting s: ChangeSetting(s.Change);                                                    break;
            case PageCommand.Ready:
                // The page script is up again: send everything from scratch.
                _log("page script ready");
                _page.ForgetWords();
                _delta.Forget();
                _sentLive=null;
                _hasSentLayout=false;
                // Zero puts the next live check, and with it a Layout sync, on the very next
                // Update.
                _nextLiveCheckAt=0f;
                ReopenAfterReload();
                break;
            case PageCommand.NoScript:
                _delta.Forget();
                _page.Install();
                break;
            case PageCommand.Resend:
                // The page noticed a lost view.
                _log("page asked for the whole view again");
                _delta.Forget();
                _shownView="";
                if(_isOpen)PushView();
                break;
            case PageCommand.Unknown u:   _log("page said: "+u.Text);                                                    break;
            // The throw reaches HandleSafely, which logs it and goes on with the next queued
            // command.
            default:throw new InvalidOperationException("unhandled page command "+command);
        }
    }

    private void SendLive(float now){
        _nextLiveCheckAt+=RefreshSeconds;
        // Example: the check was due at 3.25 and the frame came at 5.0; 4.25 is still past, so the
        // next check is set to 6.0.
        if(_nextLiveCheckAt<=now)_nextLiveCheckAt=now+RefreshSeconds;    // after a stutter, not a burst
        var where=_game.Locate();
        var isLive=Presence.ShowsButton(where);
        LogButtonChange(isLive,where);
        if(isLive==_sentLive)return;
        // If the page refuses, _sentLive keeps its old value and the next check tries again.
        if(_page.Live(isLive,KeyName()))_sentLive=isLive;
    }

    private void LogButtonChange(bool isLive,Where where){
        if(isLive==_loggedLive)return;
        _loggedLive=isLive;
        _log($"HUD button {(isLive?"shown":"hidden")} ({where})");
    }

    private void SyncLayout(){
        var view=ReadLayoutView();
        // _hasSentLayout is false after Ready, which forces a resend even of an identical view.
        if(_hasSentLayout && view==_sentLayout)return;
        if(!_page.Layout(view))return;    // the next tick retries
        _hasSentLayout=true;
        _sentLayout=view;
    }

    /// <summary>
    /// Compares against _wasInLayout, which every ReadLayoutView updates; with the bar disabled
    /// this is always false.
    /// </summary>
    private bool HasLayoutOpenedOrClosed()=>_isLayoutBarEnabled&&_game.IsInLayout()!=_wasInLayout;

    private string? ReadLayoutView(){
        try{
            // Recorded before any early return so the next HasLayoutOpenedOrClosed compares
            // against this read.
            _wasInLayout=_game.IsInLayout();
            // Feature off, or no layout: nothing for that page to hold.
            if(!_isLayoutBarEnabled||!_wasInLayout)return null;
            return LayoutBar.View(isEnabled:true,isInLayout:true,_game.Locate(),_read,GameLanguage.IsChinese());
        }catch(Exception ex){
            if(!_hasReportedLayoutFailure)_log($"reading the defenses for the Layout bar failed (reported once): {ex}");
            _hasReportedLayoutFailure=true;
            return null;
        }
    }

    private string KeyName()=>_panelKey==default?"":_panelKey.ToString();

    private void Toggle(){
        if(_isOpen){Close();return;}
        Open();
    }

    private void Open(){
        // On a failed read the panel is not open yet, so GiveUpOnFailedRead only shows the failure
        // status.
        if(!TryReadView("open",out var view)){GiveUpOnFailedRead();return;}
        if(view==null)return;    // not in a battle: say nothing
        _isOpen=true;
        InputGate.PanelOpened();
        SendOpen(view);
        _log("panel opened");
    }

    private void SendOpen(string view){
        _shownView=view;
        // The delta is marked sent only when the page call returns true, but _shownView is set
        // either way, so a refused view is not sent again until it changes.
        if(_page.Open(_delta.Next(view)))_delta.Sent();
    }

    private void Close(){
        if(!_isOpen)return;
        _isOpen=false;
        InputGate.PanelClosed();
        _page.Close();
    }

    // A battle can end with the panel open.
    private void PushView(){
        if(!TryReadView("refresh",out var view)){GiveUpOnFailedRead();return;}
        if(view==null){Close();return;}
        if(view==_shownView)return;    // an unchanged view is not sent
        _shownView=view;
        if(_page.Show(_delta.Next(view)))_delta.Sent();
    }

    private void ReopenAfterReload(){
        if(!_isOpen)return;
        if(!TryReadView("reopen",out var view)){GiveUpOnFailedRead();return;}
        if(view==null){Close();return;}
        SendOpen(view);
    }

    /// <summary>
    /// Closing first means Status sends the failure with _isOpen already false.
    /// </summary>
    private void GiveUpOnFailedRead(){Close();Status(FailedStatus);}

    /// <summary>
    /// FailedStatus is rebuilt in the current language on each use, so a failure text is recognised
    /// by comparison and shown as a failed toast; any other message is info.
    /// </summary>
    private void Status(string message)=>_page.Status(message,_isOpen,message==FailedStatus?ToastKind.Failed:ToastKind.Info);

    /// <summary>
    /// Never throws: a failed read returns false with a null view, which keeps a null view meaning
    /// "no battle" separate from a failure.
    /// </summary>
    private bool TryReadView(string reason,out string? view){
        try{view=ReadView();return true;}
        catch(Exception ex){_log($"reading the defenses for {reason} failed: {ex}");view=null;return false;}
    }

    private string ReadView()
    {
        // Set before reading, so even a failed read waits a full RefreshSeconds before the next
        // refresh.
        _nextRefreshAt=Clock.Now()+RefreshSeconds;
        return Presence.PanelView(_game.Locate(), this._read, this._power.Policy(), GameLanguage.IsChinese(), this._config.Read(KeyName()));
    }

    private void PressPower(PowerTarget target,long defenseId,PowerMode? mode){
        string message;
        try{message=_power.Press(target,defenseId,mode);_log($"power {target} {defenseId} {mode?.ToString()??"none"}: {message}");}
        catch(Exception ex){
            message=FailedStatus;
            _log($"power {target} {defenseId} failed: {ex}");
        }
        // The status goes out whether the power press succeeded or threw.
        Status(message);
        if(_isOpen)PushView();
    }

    private void ChangeSetting(SettingChange change){
        string message;
        try{message=_config.Apply(change,GameLanguage.IsChinese());_log($"setting {change}: {message}");}
        catch(Exception ex){
            message=FailedStatus;
            _log($"setting {change} failed: {ex}");
        }
        Status(message);
        if(_isOpen)PushView();
    }

    private void Press(string name,Func<DefenseOutcome> press)
    {
        string? message;
        try
        {var result=press();message=Describe(result,_game.IsInLayout(),GameLanguage.IsChinese());_log($"{name}: {result} -> {message??"(no message)"}");}
        catch(Exception ex){
            message=FailedStatus;
            _log($"{name} failed: {ex}");
        }
        // A null from Describe means no toast; the view and the Layout bar are still refreshed.
        if(message!=null)Status(message);
        if(_isOpen)PushView();
        SyncLayout();    // a repair, remove, or install changes the Layout bar at once
    }
}
