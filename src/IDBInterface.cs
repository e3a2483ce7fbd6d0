/*
 * Contract for copying the database, with a force flag.
 */
namespace ClashRoyaleToolkit
{
    public interface IDBInterface
    {
        void CopyDatabase(bool force);
    }
}
