// Stand-in for the product-authorization dongle (加密狗), a USB device that is not rebuilt here.
// It always answers that no dongle is attached, so the licence check stays in force.
namespace Dongle
{
    public static class ProductDongle
    {
        /// <summary>Whether a valid dongle for the program installed at rootPath is attached.</summary>
        public static bool IsAttached(string rootPath)
        {
            return false;
        }
    }
}
