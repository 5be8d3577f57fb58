/*
 * Hooks the game's dodge roll with a Harmony prefix that, at most about once a second and once per
 * frame, looks up a global setting and replaces its Params3 text with the player's crawler
 * chances. Use stores new chances and clears the throttle and the last-written text so the next
 * roll writes them. Any exception in the prefix turns it off for the rest of the session.
 */
using DefenseManager.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;

namespace DefenseManager.Adapters;

// Before RollDodge runs, write the player's crawler dodge chances into the
// dodge rules it reads.
internal static class DodgeRulesPatch{
    private const string RulesId="TowerZombieDodgeVsDevice";
    private static Action<string>    _log=_=>{};
    private static CrawlerDodge      _dodge=new(0,0);
    private static int               _checkedFrame=-1;
    private static long              _nextCheckAt;
    /// <summary>
    /// The text last written into Params3; a read equal to it means the rules still hold the
    /// player's chances.
    /// </summary>
    private static string?           _written;
    private static bool              _hasFailed;    // after one failure the game's own chances stay

    public static void Apply(Harmony harmony,Action<string> log){
        _log=log;
        try{harmony.Patch(AccessTools.Method(typeof(TowerCombatManager),"RollDodge"),
            prefix:new HarmonyMethod(typeof(DodgeRulesPatch),nameof(UsePlayersChances)));
            log("hooked the crawler dodge rules");}
        catch(Exception ex){
            log("could not hook TowerCombatManager.RollDodge, crawlers keep the game's dodge chances: "+ex.Message);
        }
    }

    // Reset so the next roll writes the new chances.
    public static void Use(CrawlerDodge dodge){
        _dodge=dodge;
        _written=null;
        _checkedFrame=-1;
        _nextCheckAt=0;
        _log($"crawler dodge chances set: crawler {dodge.Crawler}, armored crawler {dodge.ArmoredCrawler}");
    }

    private static void UsePlayersChances(){
        if(_hasFailed)return;
        try{
            // One timestamp read keeps the rules lookup to about once a second.
            var now=System.Diagnostics.Stopwatch.GetTimestamp();
            if(now<_nextCheckAt)return;
            // RollDodge may run many times in one frame.
            var frame=UnityFrame.Count();
            if(frame==_checkedFrame)return;
            _checkedFrame=frame;
            var config=GameSingleton.Existing<ConfigManager>()?.TryGet_Config_GlobalSetting(RulesId);
            var read=config?.Params3;
            if(config==null||string.IsNullOrEmpty(read))return;
            // Advanced only after the setting is found, so a missing setting is looked up again on
            // the next frame; Stopwatch.Frequency ticks make one second.
            _nextCheckAt=now+System.Diagnostics.Stopwatch.Frequency;
            if(read==_written)return;    // already rewritten
            // If the game replaced Params3 with other text, the rewrite starts from that new text.
            _written=_dodge.Rewrite(read);
            config.Params3=_written;
            _log("dodge rules "+read+" -> "+_written);
        }catch(Exception ex){
            _hasFailed=true;
            _log("could not set the crawler dodge chances, the game's own apply: "+ex.Message);
        }
    }
}
