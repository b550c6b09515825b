// Stand-in for MahApps.Metro.IconPacks: the icon controls and kinds the program names. No icon is drawn.
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    public class PackIconMaterial : Control
    {
        public PackIconMaterialKind Kind { get; set; }
    }

    public enum PackIconMaterialKind
    {
        ArrowExpandVertical,
    }

    public class PackIconMaterialLight : Control
    {
        public PackIconMaterialLightKind Kind { get; set; }
    }

    public enum PackIconMaterialLightKind
    {
        GridLarge,
    }

    public class PackIconModern : Control
    {
        public PackIconModernKind Kind { get; set; }
    }

    public enum PackIconModernKind
    {
        BinFull,
    }
}
