/*
 * Static helpers that each open their own context to delete a card, read it, or change its memo,
 * finding it by its key. A missing key does nothing and is reported as 0 or null.
 */
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    public static class CommonFelica
    {
        /// <summary>
        /// Returns the number of rows saved, 0 when no card has the id.
        /// </summary>
        public static int Delete(string _felicaId)
        {
            int deleteCount = 0;

            using (var db = new EfDbContext())
            {
                var felica = db.Felicas.Find(_felicaId);
                if (felica != null)
                {
                    db.Felicas.Remove(felica);
                    deleteCount = db.SaveChanges();
                }
            }
            return deleteCount;
        }

        /// <summary>
        /// The card is returned after its context is disposed, so it is no longer tracked and
        /// changing it writes nothing back; UpdateMemo is the way to persist a memo change.
        /// </summary>
        public static Felica Find(string _felicaId)
        {
            Felica felica = null;
            using (var db = new EfDbContext())
            {
                felica = db.Felicas
                        .Find(_felicaId);
            }
            return felica;
        }

        public static int UpdateMemo(string _felicaId, string _memo)
        {
            int updateCount = 0;

            using (var db = new EfDbContext())
            {
                var felica = db.Felicas.Find(_felicaId);
                if (felica != null)
                {
                    felica.Memo = _memo;
                    // SaveChanges reports 0 when the stored memo already equals _memo, because no
                    // change is detected.
                    updateCount = db.SaveChanges();
                }
            }
            return updateCount;
        }
    }
}
