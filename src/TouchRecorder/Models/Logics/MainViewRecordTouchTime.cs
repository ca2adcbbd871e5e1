/*
 * Records one card touch. It builds a touch record with a generated id, the pressed button's name,
 * the card id and the current local date and time. If the card is registered to a user, that
 * user's number and name are copied in; the record is then saved and returned in the Result.
 */
using System;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    public class MainViewRecordTouchTime
    {
        public struct Parameter
        {
            public string FelicaIdm { get; set; }
            public string ButtonName { get; set; }
        }
        public struct Result
        {
            public TouchRecord TouchRecord { get; set; }
        }

        public IResponse DoProcess(IRequest _request)
        {
            IResponse response = new Response();

            var parameter = (Parameter)_request.Parameter;
            var resultParameter = new Result();

            // A blank card id ends the call with IsSucceed still false and no error added, and
            // nothing is saved.
            if (string.IsNullOrWhiteSpace(parameter.FelicaIdm))
            {
                return response;
            }

            var record = new TouchRecord
            {
                TouchRecordId = EfDbContext.GenerateId(),
                SelectedButton = parameter.ButtonName,
                FelicaId = parameter.FelicaIdm,
            };
            // DateTime.Now is read once so the date and the time of day come from the same
            // instant.
            var now = DateTime.Now;
            record.TouchDate = now.Date;
            record.TouchTime = now.TimeOfDay;

            using (var db = new EfDbContext())
            {
                //ユーザ情報取得
                string userId = null;
                var felica = db.Felicas.Find(record.FelicaId);
                if (felica != null)
                {
                    userId = felica.UserId;
                }
                var user = db.Users.Find(userId);
                // The number and name are copied, not linked, so later edits to the user leave
                // this record unchanged. An unregistered card gets a record without them.
                if (user != null)
                {
                    record.UserNumber = user.UserNumber;
                    record.UserName = user.UserName;
                }
                
                //タッチ記録
                db.Add(record);
                db.SaveChanges();
            }
            resultParameter.TouchRecord = record;
            response.Result = resultParameter;
            response.IsSucceed = true;
            return response;
        }
    }
}
