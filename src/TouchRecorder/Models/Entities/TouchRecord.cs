/*
 * EF Core entity for the t_TouchRecord table, with one row per card touch keyed by TouchRecordId.
 * The date and the time of day are held separately, alongside the button pressed, the user's
 * details and the required FelicaId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TouchRecorder.Models.Entities
{
	[Serializable]
	[Table("t_" + nameof(TouchRecord))]
	public class TouchRecord
	{
		/// <summary>
		/// FelicaId uses the same label as Felica.DisplayName.FelicaId, and UserKana has a label
		/// although the entity has no such property.
		/// </summary>
		public struct DisplayName
		{
			public const string TouchRecordId = "システム管理項目";
			public const string TouchDate = "タッチ日付";
			public const string TouchTime = "タッチ時刻";
			public const string SelectedButton = "押したボタン";
			public const string UserNumber = "ユーザー番号";
			public const string UserName = "氏名";
			public const string UserKana = "かな";
			public const string FelicaId = "カード識別番号";
		}

		[Key]
		[Required]
		public string TouchRecordId { get; set; }

		[Required]
		public DateTime TouchDate { get; set; }

		[Required]
		public TimeSpan TouchTime { get; set; }

		public string SelectedButton { get; set; }

		public string UserNumber { get; set; }

		public string UserName { get; set; }

		[Required]
		public string FelicaId { get; set; }

		[Required]
		public DateTime CreateDateTime { get; set; }

		[Required]
		public DateTime UpdateDateTime { get; set; }
	}
}
