/*
 * EF Core entity for the m_Felica table, keyed by FelicaId. It links a card identifier to an
 * optional UserId and memo, with required creation and update timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TouchRecorder.Models.Entities
{
	[Serializable]
	[Table("m_" + nameof(Felica))]
	public class Felica
	{
		public struct DisplayName
		{
			public const string FelicaId = "カード識別番号";
			public const string UserId = "システム管理項目";
			public const string Memo = "メモ";
		}

		[Key]
		[Required]
		public string FelicaId { get; set; }

		public string UserId { get; set; }

		public string Memo { get; set; }

		[Required]
		public DateTime CreateDateTime { get; set; }

		[Required]
		public DateTime UpdateDateTime { get; set; }
	}
}
