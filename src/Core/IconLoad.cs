using System;
using System.Threading.Tasks;
namespace DefenseManager.Core
{
    /// <summary>
    /// The icon scan: it starts once and is asked for its answer every frame. An answer is kept
    /// rather than re-asked: when a scan fails, the message says so once instead of every frame.
    /// </summary>
    public sealed class IconLoad
    {
        private readonly Action<string> _log;
        private Task<(IconIndex index, string summary)>? _scan;
        private IconIndex? _icons;

        public IconLoad(Action<string> log) => _log = log;

        /// <summary>Starts the scan once; later calls do nothing.</summary>
        public void Start(Func<Task<(IconIndex index, string summary)>> scan)
        {
            if (_scan is null && _icons is null) _scan = scan();
        }

        /// <summary>
        /// Empty until the scan has finished — the page falls back to letters in the meantime,
        /// and every frame after that answers here without an await.
        /// </summary>
        public IconIndex Current
        {
            get
            {
                if (_icons is not null) return _icons;
                if (_scan is null || _scan.IsCompleted is false) return IconIndex.Empty;

                if (_scan.Status is TaskStatus.RanToCompletion)
                {
                    _icons = _scan.Result.index;
                    _log(_scan.Result.summary);
                }
                else
                {
                    _icons = IconIndex.Empty;
                    _log("no web icons, defenses and materials will show letters instead: " + (_scan.Exception?.GetBaseException().Message ?? "the search was cancelled"));
                }
                _scan = null;
                return _icons;
            }
        }
    }
}
