/*
 * Declares an empty contract, so implementers need provide no members.
 */
namespace PlataformaOnline.Interfaces
{
    public interface IHomeRepository
    {
    }
}
