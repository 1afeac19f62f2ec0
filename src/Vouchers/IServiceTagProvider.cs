/*
 * Returns a service tag and a manufacturer name as strings.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public interface IServiceTagProvider
    {
        string GetServiceTag();
        string GetManufacturer();
    }
}
