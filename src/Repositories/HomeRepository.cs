/*
 * Implements IHomeRepository with only a DatabaseRepository field and no queries.
 */
using PlataformaOnline.Interfaces;
using System.Web;

namespace PlataformaOnline.Repositories
{
   public class HomeRepository : IHomeRepository
    {
        protected DatabaseRepository DB = new DatabaseRepository();
    }
}
