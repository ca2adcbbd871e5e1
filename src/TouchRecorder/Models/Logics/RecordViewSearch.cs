/*
 * Returns the touch records whose TouchDate falls in an optional date range, sorted by date and
 * then by time. Either bound may be absent, which leaves that side open. Both bounds compare only
 * the date part, so each one takes in its whole day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    public class RecordViewSearch
    {
        public struct Parameter
        {
            public DateTime? DueDateFrom { get; set; }
            public DateTime? DueDateTo { get; set; }
        }

        public struct Result
        {
            public List<TouchRecord> TouchRecords { get; set; }
        }

        public IResponse DoProcess(IRequest _request)
        {
            IResponse response = new Response();

            var parameter = (Parameter)_request.Parameter;
            var resultParameter = new Result();

            var records = new List<TouchRecord>();

            //search
            using (var db = new EfDbContext())
            {
                // The three branches cover from-and-to, from only, and to only. With neither bound
                // set, no branch runs and the result is an empty list, not every record.
                if (parameter.DueDateFrom != null && parameter.DueDateTo != null)
                {
                    // Cutting each bound with .Date makes a bound that carries a time still cover
                    // its whole day: a From of some day at 15:30 still takes in that day's touches
                    // at 09:00. A From later than To matches nothing.
                    records = db.TouchRecords
                                .Where(x => parameter.DueDateFrom.Value.Date <= x.TouchDate && x.TouchDate <= parameter.DueDateTo.Value.Date)
                                .OrderBy(x => x.TouchDate)
                                .ThenBy(x => x.TouchTime)
                                .ToList();
                }
                else if (parameter.DueDateFrom != null)
                {
                    records = db.TouchRecords
                                .Where(x => parameter.DueDateFrom.Value.Date <= x.TouchDate)
                                .OrderBy(x => x.TouchDate)
                                .ThenBy(x => x.TouchTime)
                                .ToList();
                }
                else if (parameter.DueDateTo != null)
                {
                    records = db.TouchRecords
                                .Where(x => x.TouchDate <= parameter.DueDateTo.Value.Date)
                                .OrderBy(x => x.TouchDate)
                                .ThenBy(x => x.TouchTime)
                                .ToList();
                }
            }

            resultParameter.TouchRecords = records;
            response.Result = resultParameter;
            response.IsSucceed = true;
            return response;
        }
    }
}
