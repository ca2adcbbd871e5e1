/*
 * Registers a card, or updates its owner and memo, from the request's Parameter. When that owner
 * exists as a user, it copies the user number and name into the card's earlier touch records that
 * have no name yet. The card change and the record backfill are written together by the one
 * SaveChanges call at the end.
 */
using System.Linq;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    public class CardViewAdd
    {
        public struct Parameter
        {
            public string FelicaId { get; set; }
            public string UserId { get; set; }
            public string Memo { get; set; }
        }

        public IResponse DoProcess(IRequest _request)
        {
            IResponse response = new Response();

            // Unboxing throws InvalidCastException if the request carries any other type, so
            // callers must pass a CardViewAdd.Parameter.
            var parameter = (Parameter)_request.Parameter;

            using (var db = new EfDbContext())
            {
                //カード情報追加
                var felica = db.Felicas.Find(parameter.FelicaId);
                if (felica == null)
                {
                    felica = new Felica
                    {
                        FelicaId = parameter.FelicaId,
                        UserId = parameter.UserId,
                        Memo = parameter.Memo
                    };
                    db.Add(felica);
                }
                else
                {
                    felica.UserId = parameter.UserId;
                    felica.Memo = parameter.Memo;
                }

                //ユーザ情報取得
                var user = db.Users.Find(felica.UserId);
                // Only records whose UserName is null or empty are filled, so a record that
                // already names someone keeps that name. For example, a card moved from one user
                // to another leaves the first user's named records as they were.
                if (user != null)
                {
                    //タッチ記録にユーザ情報をコピー
                    foreach (var record in db.TouchRecords.Where(x => x.FelicaId == parameter.FelicaId && (x.UserName == null || x.UserName == "")).ToList())
                    {
                        record.UserNumber = user.UserNumber;
                        record.UserName = user.UserName;
                    }
                }
                db.SaveChanges();
            }

            response.IsSucceed = true;
            return response;
        }
    }
}
