/*
 * Reaches an optional storage add-on through reflection, so this add-on also runs when that one is
 * absent. Find searches the loaded assemblies once and binds two public static methods as
 * delegates. Both public calls depend on those delegates and return empty or zero when the add-on
 * is missing or unreachable.
 */
using System;
using System.Linq;
using System.Reflection;

namespace DefenseManager.Adapters
{
    // Package Bank is an optional mod, reached by reflection so this one runs without it. Its API is
    // looked up once.
    internal static class OptionalBank
    {
        public const string Guid = "com.dev.survivallog.packagebank";
        private const string ApiType = "PackageBank.Api.PackageBankApi";

        private static Func<int[]> _banked;
        private static Func<int, long> _takeOut;
        private static bool _hasLooked;
        private static bool _hasFailed;

        public static int[] Banked(Action<string> log)
        {
            // A missing add-on gives an empty array. A throwing call is logged only on its first
            // failure and also gives an empty array.
            if (!Find(log) || _banked == null) return Array.Empty<int>();
            try { return _banked(); }
            catch (Exception ex) { ReportOnce(log, "reading Package Bank failed: " + ex.Message); return Array.Empty<int>(); }
        }

        /// <summary>
        /// Returns 0 when the add-on is missing or the call throws; unlike Banked, every failure is
        /// logged.
        /// </summary>
        public static long TakeOut(int configId, Action<string> log)
        {
            if (!Find(log) || _takeOut == null) return 0;
            try { return _takeOut(configId); }
            catch (Exception ex) { log("taking a package out of Package Bank failed: " + ex); return 0; }
        }

        private static bool Find(Action<string> log)
        {
            // The lookup result is cached, and _hasLooked is set before trying. A failed lookup is
            // therefore never retried, and only assemblies loaded by the first call are ever
            // searched.
            if (_hasLooked) return _banked != null && _takeOut != null;
            _hasLooked = true;
            try
            {
                var api = AppDomain.CurrentDomain.GetAssemblies()
                                   .FirstOrDefault(assembly => assembly.GetName().Name == "PackageBank")
                                   ?.GetType(ApiType);
                if (api == null)
                {
                    log("Package Bank 0.5.0 or newer is not installed, so the Install list shows only packages in the yard");
                    return false;
                }
                const BindingFlags Static = BindingFlags.Static | BindingFlags.Public;
                _banked = (Func<int[]>)Delegate.CreateDelegate(typeof(Func<int[]>), api.GetMethod("BankedFurniture", Static));
                // The target method is looked up by this class's own method name, TakeOut. If
                // either method is missing or its signature differs, delegate creation throws, and
                // the catch below clears both delegates.
                _takeOut = (Func<int, long>)Delegate.CreateDelegate(typeof(Func<int, long>), api.GetMethod(nameof(TakeOut), Static));
                log("found Package Bank: banked defense packages can be installed");
                return true;
            }
            catch (Exception ex) { _banked = null; _takeOut = null; log("Package Bank is installed but its packages could not be reached: " + ex.Message); return false; }
        }

        private static void ReportOnce(Action<string> log, string message)
        {
            if (_hasFailed) return;
            _hasFailed = true;
            log(message + " (reported once)");
        }
    }
}
