/*
 * Declares an empty model class with no members, so it carries no data.
 */
using System.Web;

namespace PlataformaOnline.Models
{
    public class Contribuyentes
    {
    }
}
