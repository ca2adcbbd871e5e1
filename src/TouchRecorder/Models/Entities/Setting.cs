using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TouchRecorder.Models.Entities
{
	/// <summary>
	/// The table name must equal the "m_" + nameof(Setting) string that the restore deletes from.
	/// </summary>
	[Serializable]
	[Table("m_" + nameof(Setting))]
	public class Setting
	{
		[Key]
		[Required]
		public string SettingId { get; set; }

		public string Value { get; set; }

		[Required]
		public DateTime CreateDateTime { get; set; }

		[Required]
		public DateTime UpdateDateTime { get; set; }
	}
}
