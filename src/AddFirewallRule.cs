using NetFwTypeLib;
using System;

namespace MigrateToxLab20
{
    public class AddFirewallRule
    {
		/// <summary>
		/// Holds the message of the most recent failed call.
		/// </summary>
		public static string AddRuleError = string.Empty;

		/// <summary>
		/// Opens a TCP port for all scopes on the current firewall profile. On any failure it
		/// returns false and leaves the exception message in AddRuleError.
		/// </summary>
		public static bool		AddFireWallRule( int port_, string RuleName_ )
		{
			NetFwTypeLib.INetFwMgr fwMgr = null;

			try
			{
				//Get the I-Net Firewall
				fwMgr = new NetFwTypeLib.FwMgr();

			}
			catch (Exception ex)
			{
				AddRuleError = ex.Message;
				return false;
			}


			// Reached only once the manager exists. A failure reading the profile or adding the
			// port ends up in the same catch.
			try
			{
				//Get the Open Port
				INetFwOpenPort ToxLabPort = new FWOpenPort();
				//Get the Profile
				NetFwTypeLib.INetFwProfile fwP = fwMgr.LocalPolicy.CurrentProfile;
				//Add Port
				ToxLabPort.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
				ToxLabPort.Enabled = true;
				ToxLabPort.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
				ToxLabPort.Name = RuleName_;
				ToxLabPort.Port = port_;
				fwP.GloballyOpenPorts.Add( ToxLabPort );
				return true;
			}
			catch (Exception ex)
			{
				AddRuleError = ex.Message;
				return false;
			}//end of try.


		}


	}//end of class.
}
