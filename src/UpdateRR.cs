/*
 * Adds a nullable rs_id to the reference range data, so it can stay unset.
 */
using xLab.Common;

namespace MigrateToxLab20
{
	class UpdateRR : ReferenceRangesDto
	{
		public int? rs_id { get; set; }
	}
}
