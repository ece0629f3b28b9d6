/*
 * Numeric IDs for the menu group, the three commands bound through Command attributes, and bitmap
 * entries. These values must match the command table compiled into Menus.ctmenu.
 */
namespace VSIX2022
{
    internal sealed class PackageIds
    {
        public const int MyMenuGroup = 0x0001;

        public const int Command_ValraBexConfigure = 256;
        public const int Command_ValraBexAttachNow = 257;
        public const int Command_ValraBexEnableDisable = 258;

        public const int bmpPic1 = 1;
        public const int bmpPic2 = 2;
        public const int bmpPic3 = 3;
        public const int bmpPicX = 4;
        public const int bmpPicArrows = 5;
        public const int bmpPicStrikethrough = 6;
    }
}
