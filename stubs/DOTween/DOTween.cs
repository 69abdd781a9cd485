// Stand-in for DG.Tweening: src/LaserGunTrigger.cs only names the namespace, so it holds no public type (not the vendor's code).
namespace DG.Tweening
{
    internal static class DOTweenNamespace
    {
    }
}
