using System;
using System.Collections.Generic;
using System.Linq;
namespace DefenseManager.Core
{
    /// <summary>
    /// The shared reserve as repairs are approved in sequence, so nine broken defenses do
    /// not all quote against the same stockpile. The first approved repair wins; those
    /// after it see a smaller reserve.
    /// </summary>
    public sealed class MaterialBudget
    {
        private readonly Dictionary<int, int> _left;
        public MaterialBudget(IReadOnlyDictionary<int, int> stock) => _left = stock.ToDictionary(entry => entry.Key, entry => Math.Max(0, entry.Value));

        /// <summary>The stock, less what the repairs already queued will spend.</summary>
        public static MaterialBudget Of(Survey survey)
        {
            var budget = new MaterialBudget(survey.Materials.ToDictionary(entry => entry.Key, entry => entry.Value.Stock));
            foreach (var repairing in survey.Defenses.Where(defense => defense.IsRepairQueued)) budget.Reserve(repairing.Cost);
            return budget;
        }

        public int Left(int itemId) => _left.GetValueOrDefault(itemId);

        public IReadOnlyDictionary<int, int> Missing(IReadOnlyDictionary<int, int> cost)
        {
            var missing = new SortedDictionary<int, int>();
            foreach ((var item, var need) in cost)
            {
                var shortBy = need - Left(item);
                if (shortBy > 0) missing[item] = shortBy;
            }
            return missing;
        }

        public void Reserve(IReadOnlyDictionary<int, int> cost)
        {
            foreach ((var item, var need) in cost) _left[item] = Math.Max(0, Left(item) - Math.Max(0, need));
        }
    }
}
