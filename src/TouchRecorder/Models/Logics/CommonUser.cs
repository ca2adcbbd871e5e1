/*
 * Static helpers for the user table, each with its own short-lived context: delete or update one
 * user found by UserId, fetch one, or list users. Update and Delete return the SaveChanges count,
 * or 0 when no user has the id. The listing methods sort by UserNumber and then by UserId, which
 * gives users with equal numbers a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    public static class CommonUser
    {
        /// <summary>
        /// 入力パラメータ
        /// </summary>
        public struct UpdateRequest
        {
            public string UserId { get; set; }
            public string UserNumber { get; set; }
            public string UserName { get; set; }
            public string UserKana { get; set; }
        }

        public static int Delete(string _userId)
        {
            int deleteCount = 0;

            using (var db = new EfDbContext())
            {
                var user = db.Users.Find(_userId);
                if (user != null)
                {
                    db.Users.Remove(user);
                    deleteCount = db.SaveChanges();
                }
            }
            return deleteCount;
        }

        /// <summary>
        /// All three fields are overwritten, with null if that is what the request holds, so
        /// callers must send the full set of values and not only the changed ones.
        /// </summary>
        public static int Update(UpdateRequest _request)
        {
            int updateCount = 0;

            using (var db = new EfDbContext())
            {
                var user = db.Users.Find(_request.UserId);
                if (user != null)
                {
                    user.UserNumber = _request.UserNumber;
                    user.UserName = _request.UserName;
                    user.UserKana = _request.UserKana;
                    updateCount = db.SaveChanges();
                }
            }
            return updateCount;
        }

        /// <summary>
        /// As with the other Find helpers, the returned user is detached once the context is
        /// disposed.
        /// </summary>
        public static User Find(string _userId)
        {
            User user = null;
            using (var db = new EfDbContext())
            {
                user = db.Users
                        .Find(_userId);
            }
            return user;
        }

        public static List<User> SearchAllUser()
        {
            var users = new List<User>();
            using (var db = new EfDbContext())
            {
                users = db.Users
                       .OrderBy(o => o.UserNumber)
                       .ThenBy(o => o.UserId)
                       .ToList();
            }
            return users;
        }

        /// <summary>
        /// A null keyword lists every user, just as SearchAllUser does. Otherwise a user matches
        /// when the keyword appears anywhere in UserNumber, UserName or UserKana; for example, a
        /// keyword of 12 matches a UserNumber of 0123.
        /// </summary>
        public static List<User> SearchUserByKeyword(string _keyword)
        {
            var users = new List<User>();
            using (var db = new EfDbContext())
            {
                if (_keyword == null)
                {
                    users = db.Users
                                .OrderBy(o => o.UserNumber)
                                .ThenBy(o => o.UserId)
                                .ToList();
                }
                else
                {
                    users = db.Users
                                .Where(x => x.UserNumber.Contains(_keyword) || x.UserName.Contains(_keyword) || x.UserKana.Contains(_keyword))
                                .OrderBy(o => o.UserNumber)
                                .ThenBy(o => o.UserId)
                                .ToList();
                }
            }
            return users;
        }
    }
}
