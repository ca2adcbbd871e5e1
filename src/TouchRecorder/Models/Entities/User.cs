/*
 * EF Core entity for the m_User table, keyed by UserId, with a required UserName and an optional
 * number and kana.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TouchRecorder.Models.Entities
{
	[Serializable]
	[Table("m_" + nameof(User))]
	public class User
	{
		/// <summary>
		/// UserViewExport writes these labels as the header row, and UserViewImport requires them
		/// as column names, so changing one stops earlier exports from importing.
		/// </summary>
		public struct DisplayName
		{
			public const string UserId = "システム管理項目";
			public const string UserNumber = "ユーザー番号";
			public const string UserName = "氏名";
			public const string UserKana = "かな";
		}

		[Key]
		[Required]
		public string UserId { get; set; }

		public string UserNumber { get; set; }

		[Required]
		public string UserName { get; set; }

		public string UserKana { get; set; }

		[Required]
		public DateTime CreateDateTime { get; set; }

		[Required]
		public DateTime UpdateDateTime { get; set; }
	}
}
