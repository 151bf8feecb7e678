/*
 * Holds state shared by every MigrateTo20 form: one static list of UpdateRR entries, which starts
 * empty when the class loads.
 */
namespace MigrateToxLab20
{
    using BackUpMySqlDb;
    using C1.Win.C1FlexGrid;
    using DirectoryClone;
    using LoggingAndProgress;
    using MySql.Conn;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using xEngine.Framework;
    using xLab.Common;
    using xLab.Enums;
    using xLab.Types;
    using xWidgets;

    public partial class MigrateTo20 : Form, IBackupCallBack, ICloneCallBack
    {
        #region Static Fields

        /// <summary>
        /// The list is static, so entries added through one form instance stay visible to any later
        /// instance until something removes them.
        /// </summary>
        private static List<UpdateRR> m_UpdateRrList = new List<UpdateRR>();

        #endregion Static Fields
    }
}
