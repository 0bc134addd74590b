/*
 * Declares one member, ValidateModel, that page types must implement.
 */
namespace JALVAVEL.Setup.UI
{
    public interface IPage
    {
        void ValidateModel();
    }
}
