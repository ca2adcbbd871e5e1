/*
 * Adds one user with a generated UserId after checking the registration limit. The count is read
 * in one context and the insert is done in a second.
 */
using System;
using System.Linq;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
	public class UserViewAddUser
	{
		#region ロジック

		public struct Parameter
		{
			public int UserRegistrationMaxCount { get; set; }
			public string UserNumber { get; set; }
			public string UserName { get; set; }
			public string UserKana { get; set; }
		}

		public IResponse DoProcess(IRequest _request)
		{
			IResponse response = new Response();
			var parameter = (Parameter)_request.Parameter;
			int userCount;

			using (var context = new EfDbContext())
			{
				userCount = context.Users.Count();
			}

			// A limit of zero or less means no limit. With a limit of 30 and 30 users already
			// stored, a warning is returned and nothing is inserted.
			if(parameter.UserRegistrationMaxCount > 0 && userCount >= parameter.UserRegistrationMaxCount)
			{
				response.Warnings.Add(Warning.USER_VIEW_USER_REGISTRATION_MAX_COUNT_OVER);
				return response;
			}

			using (var context = new EfDbContext())
			{
				var record = new User()
				{
					UserId = EfDbContext.GenerateId(),
					UserNumber = parameter.UserNumber,
					UserName = parameter.UserName,
					UserKana = parameter.UserKana,
				};
				context.Add(record);
				context.SaveChanges();
			}
			response.IsSucceed = true;
			return response;
		}
		#endregion
	}
}
