/*
 * Applies facility assignments to the client grid's rows and drives two progress bars. The overall
 * bar has 16 steps, and the per-item bar is reset with a caller-given maximum and a prompt written
 * to the progress log. The increment helpers stop at each bar's maximum.
 */
using System;
using System.Windows.Forms;
using LoggingAndProgress;
using xEngine.Framework;
using xLab.Common;
using xLab.Enums;
using BackUpMySqlDb;
using DirectoryClone;

namespace MigrateToxLab20 {
    public partial class MigrateTo20 : Form, IBackupCallBack, ICloneCallBack {

        private void UpdateClients() {
            m_LogP.rtbAdd("Updating User Stations", false);
            // Starts at row 1, so row 0 is never read as a client.
            for (int iRow = 1; iRow < fg_Clients.Rows.Count; iRow++) {
                ClientDto _o = (ClientDto) fg_Clients.Rows[iRow]["object"];
                // A set default facility overrides every row's own FacilityId column value.
                if (!m_DefaultFacility.HasValue) {
                    _o.xclient_facility = xEngine.Framework.ObjectExtensions.OtoInt(fg_Clients.Rows[iRow]["FacilityId"]);
                } else {
                    _o.xclient_facility = m_DefaultFacility;
                }
                // Only marks the in-memory object; nothing in this method saves it.
                _o.Status = eStatus.Updated;
                m_LogP.rtbAdd("Updating Client for " + _o.xclient_name, false);
            }

        }

        private void Gcb_DefaultFacility_SelectedIndexChanged(object sender, EventArgs e) {
            
            // Clears any validation error shown on the default facility box once its selection
            // changes.
            err.SetError(gcb_DefaultFacility, "");
        }

        private void FinishReset() {
            Pb_Download.Minimum = 0;
            Pb_Download.Maximum = 16;
            Pb_Download.Value = 0;
        }
        private void FinishInc() {
            // Without this guard, stepping past Maximum would make ProgressBar throw
            // ArgumentOutOfRangeException.
            if (Pb_Download.Value == Pb_Download.Maximum) {
                return;
            }

            Pb_Download.Value += 1;

        }

        /// <summary>
        /// Sets the item bar's range to 0..maxValue_ and logs the prompt without a newline flag.
        /// </summary>
        private void ItemReset(int maxValue_, string prompt_) {
            pb_Item.Minimum = 0;
            pb_Item.Maximum = maxValue_;
            pb_Item.Value = 0;
            rtb_Progress.RtbAdd(prompt_, m_LogFile, false);
        }

        private void ItemInc() {
            if (pb_Item.Value == pb_Item.Maximum) {
                return;
            }

            pb_Item.Value += 1;
        }

    }

}
