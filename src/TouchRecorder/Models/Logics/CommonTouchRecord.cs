/*
 * Trims the touch record table down to a given number of rows within a single context.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    public static class CommonTouchRecord
    {
        public static int DeleteOldRecords(int _remainRecordCount)
        {
            int deleteCount = 0;

            using (var db = new EfDbContext())
            {
                // LIMIT -1 with OFFSET means no upper limit, so after sorting by TouchRecordId
                // descending the query skips the first _remainRecordCount rows and selects all the
                // rest. With 10 rows and 3 to keep, 7 are deleted and 7 is returned.
                var deleteRecords = db.TouchRecords.FromSqlRaw("select * from t_TouchRecord order by TouchRecordId desc LIMIT -1 OFFSET {0}", _remainRecordCount);
                deleteCount = deleteRecords.Count();
                db.TouchRecords.RemoveRange(deleteRecords);
                db.SaveChanges();
            }
            return deleteCount;
        }
    }
}
