/*
 * Stores the two button captions as Setting rows keyed ButtonNameEnter and ButtonNameLeave. Each
 * row is created when Find returns nothing; otherwise the tracked row's Value is updated.
 */
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;
using TouchRecorder.Utils;

namespace TouchRecorder.Models.Logics
{
	public class SettingsViewSaveButtonName
	{
		#region ロジック

		public struct Parameter
		{
			public string ButtonNameEnter { get; set; }
			public string ButtonNameLeave { get; set; }
		}

		public IResponse DoProcess(IRequest _request)
		{
			IResponse response = new Response();
			var parameter = (Parameter)_request.Parameter;

			using (var context = new EfDbContext())
			{
				var recordEnter = context.Settings.Find("ButtonNameEnter");
				if (recordEnter == null)
				{
					recordEnter = new Setting()
					{
						SettingId = "ButtonNameEnter",
					};
					context.Add(recordEnter);
				}
				recordEnter.Value = parameter.ButtonNameEnter;
				// Each caption is saved by its own SaveChanges, with no transaction, so if the
				// second save fails the first caption stays stored.
				context.SaveChanges();

				var recordLeave = context.Settings.Find("ButtonNameLeave");
				if (recordLeave == null)
				{
					recordLeave = new Setting()
					{
						SettingId = "ButtonNameLeave",
					};
					context.Add(recordLeave);
				}
				recordLeave.Value = parameter.ButtonNameLeave;
				context.SaveChanges();
			}
			response.IsSucceed = true;
			return response;
		}
		#endregion
	}
}
