/*
 * Hosts the per-frame tick. Unity calls Update on this component, which runs the defense and
 * unlock sessions held in static fields set from outside, and logs each distinct exception once,
 * up to a cap.
 */
using DefenseManager.Core;
using HarmonyLib;
using UnityEngine;

namespace DefenseManager.Adapters;

public sealed class DefenseTicker:MonoBehaviour{
    internal static DefenseSession?  Session;
    internal static UnlockSession?  Unlocks;
    internal static Action<string> Log=_=>{};

    // The log keeps one entry per distinct error.
    private const int MaxReportedFailures=20;
    private static readonly HashSet<string> ReportedFailures=new();

    /// <summary>
    /// The pointer constructor lets Il2CppInterop wrap this managed type as a Unity component.
    /// </summary>
    public DefenseTicker(IntPtr pointer):base(pointer){}

    private void Update(){
        try{
            // A throw from Session skips Unlocks for that frame.
            Session?.Update();
            Unlocks?.Update();
        }catch(Exception ex){
            // Repeating every frame would bury the evidence of the first report.
            ReportFailure(ex);
        }
    }

    private static void ReportFailure(Exception ex)
    {
        // Keyed by exception type and message; once 20 keys are held, new ones are neither stored
        // nor logged.
        if(ReportedFailures.Count>=MaxReportedFailures||!ReportedFailures.Add(ex.GetType().FullName+": "+ex.Message))return;
        Log("update failed (each distinct failure reported once): "+ex);
        if(ReportedFailures.Count==MaxReportedFailures)Log($"{MaxReportedFailures} distinct update failures reported; further ones are not logged");
    }
}
