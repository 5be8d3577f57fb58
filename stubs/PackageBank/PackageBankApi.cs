/*
 * Stand-in for the optional Package Bank mod's API, over the bank that the world file gives.
 * Taking a package out lays it on a free yard package spot, as the mod does.
 */
using StandIns;

namespace PackageBank.Api;

public static class PackageBankApi
{
    /// <summary>The config id of every banked package, one entry per package.</summary>
    public static int[] BankedFurniture() => World.Bank.ToArray();

    /// <summary>The bag id of the package laid in the yard, -1 when every spot is full, 0 when none is banked.</summary>
    public static long TakeOut(int configId)
    {
        if (!World.Bank.Contains(configId)) return 0;
        var bagId = World.PlaceBag(configId);
        if (bagId > 0) World.Bank.Remove(configId);
        return bagId;
    }
}
