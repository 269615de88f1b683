/*
 * Treats zero or positive status as success, negative as failure.
 */
namespace Bentley.Installer.AutoPlant.UX
{
    internal class Hresult
    {
        public static bool Succeeded(int status)
        {
            return status >= 0;
        }
    }
}
