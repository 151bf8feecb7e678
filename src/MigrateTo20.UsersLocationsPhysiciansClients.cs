/*
 * Drives four wizard pages of the migration form, which give a facility to each user, location,
 * physician and client workstation. Each SetUp method fills a FlexGrid with one row per persisted
 * record. The record itself sits in a hidden "object" column and its facility id in a hidden
 * "FacilityId" column. A combo editor on the visible Facility column lets the operator choose, and
 * the grid's AfterEdit handler copies that choice into FacilityId. Each Next button refuses to go
 * on while any row still holds the QuestionMarked placeholder; otherwise the matching Update
 * method writes the ids back onto the records, marks them Changed, logs them and shows the next
 * group box. m_DefaultFacility, when set, seeds unassigned rows and at update time replaces
 * whatever the grid holds.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using xLab.Common;
using xEngine.Framework;
using xLab.Enums;
using DirectoryClone;
using LoggingAndProgress;
using BackUpMySqlDb;
using xWidgets;

namespace MigrateToxLab20
{
    public partial class MigrateTo20 : System.Windows.Forms.Form, IBackupCallBack, ICloneCallBack
    {
        /// <summary>
        /// Builds the users page. Row 0 is the caption row, so setting Rows.Count to 1 drops any
        /// earlier data rows. The columns are named so that later code addresses cells by name, and
        /// Cols.Count must stay equal to the number of names set below.
        /// </summary>
        private void SetUpFgUsers()
        {
            fg_Users.Rows.Count = 1;
            fg_Users.Cols.Count = 5;
            fg_Users.Cols[0].Name = "object";
            fg_Users.Cols[1].Name = "UFname";
            fg_Users.Cols[2].Name = "ULname";
            fg_Users.Cols[3].Name = "Facility";
            // Fg_Users_AfterEdit recognises this column by its GenericComboBoxEx editor. If
            // another column got such an editor, its edits would also overwrite FacilityId.
            fg_Users.Cols[3].Editor = GetFacilities();
            fg_Users.Cols[4].Name = "FacilityID";
            fg_Users.Rows[0]["UFname"] = "First Name";
            fg_Users.Rows[0]["ULname"] = "Last Name";
            fg_Users.Rows[0]["Facility"] = "Facility";

            foreach (UserDto aUser in UserModel.Persistent)
            {
                // Super users get no row, so the Next check and UpdateUsers never see them.
                if (!UserModel.IsSuperUser(aUser.UID))
                {
                    fg_Users.Rows.Add();
                    // Rows.Add appends, so Rows.Count - 1 is the row just added. The DTO kept here
                    // is what UpdateUsers casts back and changes.
                    fg_Users.Rows[fg_Users.Rows.Count - 1]["object"] = aUser;
                    fg_Users.Rows[fg_Users.Rows.Count - 1]["UFname"] = aUser.UFname;
                    fg_Users.Rows[fg_Users.Rows.Count - 1]["ULname"] = aUser.ULname;

                    // The id comes from the user's own facility if it has one, else from
                    // m_DefaultFacility, else the QuestionMarked placeholder. For example, a user
                    // with no facility and no default gets QuestionMarked, and btn_UserNext_Click
                    // then shows lbl_UserError until a facility is picked.
                    if (!aUser.facility.HasValue)
                    {
                        if (!m_DefaultFacility.HasValue)
                        {
                            fg_Users.Rows[fg_Users.Rows.Count - 1]["FacilityId"] = eBsAdditions.QuestionMarked;
                        }
                        else
                        {
                            fg_Users.Rows[fg_Users.Rows.Count - 1]["FacilityId"] = m_DefaultFacility;
                        }
                    }
                    else
                    {
                        fg_Users.Rows[fg_Users.Rows.Count - 1]["FacilityId"] = aUser.facility;
                    }
                    // The visible text is built by SetFacility from the user's stored facility,
                    // not from the id chosen above.
                    fg_Users.Rows[fg_Users.Rows.Count - 1]["Facility"] = SetFacility(aUser.facility);
                }
            }
            fg_Users.Cols["object"].Visible = false;
            fg_Users.Cols["FacilityId"].Visible = false;
            fg_Users.AutoSizeCols();
            fg_Users.ExtendLastCol = true;
            // Keeps the hidden FacilityId in step with whatever the operator picks in the Facility
            // combo, since the Next check and UpdateUsers read only that hidden cell.
            fg_Users.AfterEdit += new RowColEventHandler(Fg_Users_AfterEdit);
        }

        private void Fg_Users_AfterEdit(object sender, RowColEventArgs e)
        {
            // Only the Facility column carries a GenericComboBoxEx editor. An edit in any other
            // column gives null here and is ignored. The result of GetSelected goes into
            // FacilityId, where the Next button compares it with QuestionMarked.
            GenericComboBoxEx aCombo = fg_Users.Cols[e.Col].Editor as GenericComboBoxEx;
            if (aCombo == null) return;   // not the Facility column
            fg_Users.Rows[e.Row]["FacilityId"] = aCombo.GetSelected(eBsAdditions.QuestionMarked);
        }

        private void btn_UserNext_Click(object sender, EventArgs e)
        {
            lbl_UserError.Visible = false;
            // Starts at 1 to skip the caption row. The first row still holding the placeholder
            // shows the error and returns, so no user is updated and the page stays open.
            for (int i = 1; i < fg_Users.Rows.Count; i++)
            {
                if (fg_Users.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.QuestionMarked)
                {
                    lbl_UserError.Visible = true;
                    return;
                }
            }
            // Reached only when every row has a real facility id.
            UpdateUsers();
            rtb_Progress.Visible = true;
            gb_FacilityUsers.Visible = false;
            rtb_Progress.Visible = false;
            gb_Locations.Visible = true;
        }

        /// <summary>
        /// Copies each row's choice onto its UserDto and sets Status to Changed. Nothing is saved
        /// here. Row 0 is skipped because it holds captions, not a DTO.
        /// </summary>
        private void UpdateUsers()
        {
            m_LogP.rtbAdd("Updating Users", false);
            for (int i=1; i<fg_Users.Rows.Count; i++)
            {
                UserDto aUser = (UserDto)fg_Users.Rows[i]["object"];
                aUser.Status = eStatus.Changed;
                // A default facility wins over the grid. With default 3 and a row set to 7, the
                // user still gets facility 3.
                if (!m_DefaultFacility.HasValue)
                {
                    aUser.facility = fg_Users.Rows[i]["FacilityId"].OtoInt();
                }
                else
                {
                    aUser.facility = m_DefaultFacility;
                }
                m_LogP.rtbAdd("User " + aUser.UFname + " " + aUser.ULname, false);
            }
        }

        /// <summary>
        /// Same pattern as the users page, with seven columns. Location name, address, city and
        /// state are shown read from the DTO, and the Facility combo sits in column 5.
        /// </summary>
        private void SetUpFgLocations()
        {
            fg_Locations.Rows.Count = 1;
            fg_Locations.Cols.Count = 7;
            fg_Locations.Cols[0].Name = "object";
            fg_Locations.Cols[1].Name = "Name";
            fg_Locations.Cols[2].Name = "Address";
            fg_Locations.Cols[3].Name = "City";
            fg_Locations.Cols[4].Name = "State";
            fg_Locations.Cols[5].Name = "Facility";
            fg_Locations.Cols[5].Editor = GetFacilities();
            fg_Locations.Cols[6].Name = "FacilityId";
            fg_Locations.Rows[0]["Name"] = "Location Name";
            fg_Locations.Rows[0]["Address"] = "Address";
            fg_Locations.Rows[0]["City"] = "City";
            fg_Locations.Rows[0]["State"] = "State";
            fg_Locations.Rows[0]["Facility"] = "Facility";

            fg_Locations.Cols["object"].Visible = false;
            foreach (LocationDto aLoc in LocationModel.Persistent)
            {
                fg_Locations.Rows.Add();
                fg_Locations.Rows[fg_Locations.Rows.Count - 1]["object"] = aLoc;
                fg_Locations.Rows[fg_Locations.Rows.Count - 1]["Name"] = aLoc.LocationName;
                fg_Locations.Rows[fg_Locations.Rows.Count - 1]["Address"] = aLoc.loc_addr1;
                fg_Locations.Rows[fg_Locations.Rows.Count - 1]["City"] = aLoc.loc_city;
                fg_Locations.Rows[fg_Locations.Rows.Count - 1]["State"] = aLoc.loc_state;
                // Same three-way choice: the location's own facility, then m_DefaultFacility, then
                // the QuestionMarked placeholder that blocks btn_LocationNext_Click.
                if (!aLoc.loc_facility.HasValue)
                {
                    if (!m_DefaultFacility.HasValue)
                    {
                        fg_Locations.Rows[fg_Locations.Rows.Count - 1]["FacilityId"] = eBsAdditions.QuestionMarked;
                    }
                    else
                    {
                        fg_Locations.Rows[fg_Locations.Rows.Count - 1]["FacilityId"] = m_DefaultFacility;
                    }
                }
                else
                {
                    fg_Locations.Rows[fg_Locations.Rows.Count - 1]["FacilityId"] = aLoc.loc_facility;
                }
                fg_Locations.Rows[fg_Locations.Rows.Count - 1]["Facility"] = SetFacility(aLoc.loc_facility);
            }
            fg_Locations.AutoSizeCols();
            fg_Locations.ExtendLastCol = true;
            fg_Locations.Cols["object"].Visible = false;
            fg_Locations.Cols["FacilityId"].Visible = false;
            // Wires the handler that copies the combo choice into the hidden FacilityId.
            fg_Locations.AfterEdit += new RowColEventHandler(Fg_Locations_AfterEdit);
        }

        private void Fg_Locations_AfterEdit(object sender, RowColEventArgs e)
        {
            // Null editor means the edited cell is not the Facility column, so nothing changes.
            GenericComboBoxEx aCombo = fg_Locations.Cols[e.Col].Editor as GenericComboBoxEx;
            if (aCombo == null) return;   // not the Facility column
            fg_Locations.Rows[e.Row]["FacilityId"] = aCombo.GetSelected(eBsAdditions.QuestionMarked);
        }

        private void btn_LocationNext_Click(object sender, EventArgs e)
        {
            lbl_LocationError.Visible = false;
            for (int i = 1; i < fg_Locations.Rows.Count; i++)
            {
                // Any location still on the placeholder stops the step before UpdateLocations
                // runs.
                if (fg_Locations.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.QuestionMarked)
                {
                    lbl_LocationError.Visible = true;
                    return;
                }
            }
            // The progress box is shown around UpdateLocations so that its log lines are visible,
            // and the physicians page opens afterwards.
            gb_Locations.Visible = false;
            rtb_Progress.Visible = true;
            UpdateLocations();
            rtb_Progress.Visible = false;
            gb_Physicians.Visible = true;
        }

        /// <summary>
        /// Mirrors UpdateUsers for locations. When m_DefaultFacility is set, it replaces every grid
        /// choice.
        /// </summary>
        private void UpdateLocations()
        {

            m_LogP.rtbAdd("Updating Locations", false);
            for (int i = 1; i < fg_Locations.Rows.Count; i++)
            {
                LocationDto aLoc = (LocationDto)fg_Locations.Rows[i]["object"];
                aLoc.Status = eStatus.Changed;
                if (!m_DefaultFacility.HasValue)
                {
                    aLoc.loc_facility = fg_Locations.Rows[i]["FacilityId"].OtoInt();
                }
                else
                {
                    aLoc.loc_facility = m_DefaultFacility;
                }
                m_LogP.rtbAdd("Location " + aLoc.loc_name, false);
            }
        }
        /// <summary>
        /// Physicians page with eight columns. Both hidden columns are hidden before the rows are
        /// added, and the Facility combo is in column 6.
        /// </summary>
        private void SetUpFgPhysicians()
        {
            fg_Physicians.Rows.Count = 1;
            fg_Physicians.Cols.Count = 8;
            fg_Physicians.Cols[0].Name = "object";
            fg_Physicians.Cols[1].Name = "fname";
            fg_Physicians.Cols[2].Name = "lname";
            fg_Physicians.Cols[3].Name = "Address";
            fg_Physicians.Cols[4].Name = "City";
            fg_Physicians.Cols[5].Name = "State";
            fg_Physicians.Cols[6].Name = "Facility";
            fg_Physicians.Cols[6].Editor = GetFacilities();
            fg_Physicians.Cols[7].Name = "FacilityId";
            fg_Physicians.Rows[0]["fname"] = "First Name";
            fg_Physicians.Rows[0]["lname"] = "Last Name";
            fg_Physicians.Rows[0]["Address"] = "Address";
            fg_Physicians.Rows[0]["City"] = "City";
            fg_Physicians.Rows[0]["State"] = "State";
            fg_Physicians.Rows[0]["Facility"] = "Facility";

            fg_Physicians.Cols["object"].Visible = false;
            fg_Physicians.Cols["FacilityId"].Visible = false;
            foreach (PhysicianDto aPhysician in PhysicianModel.Persistent)
            {
                fg_Physicians.Rows.Add();
                fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["object"] = aPhysician;
                fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["fname"] = aPhysician.doc_fname;
                fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["lname"] = aPhysician.doc_lname;
                fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["Address"] = aPhysician.doc_addr1;
                fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["City"] = aPhysician.doc_city;
                fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["State"] = aPhysician.doc_state;
                // The row's id is the physician's own facility, else the default, else the
                // QuestionMarked placeholder.
                if (!aPhysician.doc_facility.HasValue)
                {
                    if (!m_DefaultFacility.HasValue)
                    {
                        fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["FacilityId"] = eBsAdditions.QuestionMarked;
                    }
                    else
                    {
                        fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["FacilityId"] = m_DefaultFacility;
                    }
                }
                else
                {
                    fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["FacilityId"] = aPhysician.doc_facility;
                }
                fg_Physicians.Rows[fg_Physicians.Rows.Count - 1]["Facility"] = SetFacility(aPhysician.doc_facility);
            }
            fg_Physicians.AutoSizeCols();
            fg_Physicians.ExtendLastCol = true;
            fg_Physicians.AfterEdit += new RowColEventHandler(Fg_Physicians_AfterEdit);
        }
        private void Fg_Physicians_AfterEdit(object sender, RowColEventArgs e)
        {
            // Only the Facility column has a GenericComboBoxEx editor, so edits elsewhere return
            // early.
            GenericComboBoxEx aCombo = fg_Physicians.Cols[e.Col].Editor as GenericComboBoxEx;
            if (aCombo == null) return;   // not the Facility column
            fg_Physicians.Rows[e.Row]["FacilityId"] = aCombo.GetSelected(eBsAdditions.QuestionMarked);
        }
        private void btn_PhysicianNext_Click(object sender, EventArgs e)
        {
            lbl_PhysicianError.Visible = false;
            for (int i = 1; i < fg_Physicians.Rows.Count; i++)
            {
                // Any row left on QuestionMarked shows lbl_PhysicianError and keeps the page.
                if (fg_Physicians.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.QuestionMarked)
                {
                    lbl_PhysicianError.Visible = true;
                    return;
                }
            }
            gb_Physicians.Visible = false;
            rtb_Progress.Visible = true;
            UpdatePhysicians();
            rtb_Progress.Visible = false;
            // After physicians comes the workstation page, gb_UserStations, which holds the
            // clients grid.
            gb_UserStations.Visible = true;
        }
        /// <summary>
        /// Marks every physician Changed and sets doc_facility, taken from the grid unless
        /// m_DefaultFacility is set.
        /// </summary>
        private void UpdatePhysicians()
        {

            m_LogP.rtbAdd("Updating Physicians", false);
            for (int i = 1; i < fg_Physicians.Rows.Count; i++)
            {
                PhysicianDto aPhysician = (PhysicianDto)fg_Physicians.Rows[i]["object"];
                aPhysician.Status = eStatus.Changed;
                if (!m_DefaultFacility.HasValue)
                {
                    aPhysician.doc_facility = fg_Physicians.Rows[i]["FacilityId"].OtoInt();
                }
                else
                {
                    aPhysician.doc_facility = m_DefaultFacility;
                }
                m_LogP.rtbAdd("Physician " + aPhysician.doc_fname + " " + aPhysician.doc_lname, false);
            }
        }
        /// <summary>
        /// Clients page with four columns: the hidden DTO, the workstation name, the Facility combo
        /// and the hidden FacilityId.
        /// </summary>
        private void SetupFgClients()
        {
            fg_Clients.Rows.Count = 1;
            fg_Clients.Cols.Count = 4;
            fg_Clients.Cols[0].Name = "object";
            fg_Clients.Cols[1].Name = "Name";
            fg_Clients.Cols[2].Name = "Facility";
            fg_Clients.Cols[2].Editor = GetFacilities();
            fg_Clients.Cols[3].Name = "FacilityId";
            fg_Clients.Rows[0]["Name"] = "Workstation Name";
            fg_Clients.Rows[0]["Facility"] = "Facility";
            fg_Clients.Cols["object"].Visible = false;
            fg_Clients.Cols["FacilityId"].Visible = false;
            foreach (ClientDto aClient in ClientModel.Persistent)
            {
                fg_Clients.Rows.Add();
                fg_Clients.Rows[fg_Clients.Rows.Count - 1]["object"] = aClient;
                fg_Clients.Rows[fg_Clients.Rows.Count - 1]["Name"] = aClient.xclient_name;
                // Same fallback order as the other grids: the client's own facility, then
                // m_DefaultFacility, then the QuestionMarked placeholder.
                if (!aClient.xclient_facility.HasValue)
                {
                    if (!m_DefaultFacility.HasValue)
                    {
                        fg_Clients.Rows[fg_Clients.Rows.Count - 1]["FacilityId"] = eBsAdditions.QuestionMarked;
                    }
                    else
                    {
                        fg_Clients.Rows[fg_Clients.Rows.Count - 1]["FacilityId"] = m_DefaultFacility;
                    }
                }
                else
                {
                    fg_Clients.Rows[fg_Clients.Rows.Count - 1]["FacilityId"] = aClient.xclient_facility;
                }
                fg_Clients.Rows[fg_Clients.Rows.Count - 1]["Facility"] = SetFacility(aClient.xclient_facility);
            }
            fg_Clients.AutoSizeCols();
            fg_Clients.ExtendLastCol = true;
            fg_Clients.AfterEdit += new RowColEventHandler(Fg_Clients_AfterEdit);
        }

        private void Fg_Clients_AfterEdit(object sender, RowColEventArgs e)
        {
            // Edits outside the Facility column leave FacilityId untouched.
            GenericComboBoxEx aCombo = fg_Clients.Cols[e.Col].Editor as GenericComboBoxEx;
            if (aCombo == null) return;   // not the Facility column
            fg_Clients.Rows[e.Row]["FacilityId"] = aCombo.GetSelected(eBsAdditions.QuestionMarked);
        }

        /// <summary>
        /// Last grid step. It checks the clients, writes them back, and then prepares the finish
        /// page.
        /// </summary>
        private void btn_ClientNext_Click(object sender, EventArgs e)
        {
            lbl_ClientError.Visible = false;
            for (int i = 1; i < fg_Clients.Rows.Count; i++)
            {
                // Leaves as soon as one workstation still shows the placeholder, before any client
                // is updated.
                if (fg_Clients.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.QuestionMarked)
                {
                    lbl_ClientError.Visible = true;
                    return;
                }
            }
            gb_UserStations.Visible = false;
            rtb_Progress.Visible = true;
            UpdateClients();
            // Refills the default facility combo from FacilityModel.MakeCbOptions, with
            // FacilityDto.Select passed as an extra entry, and sets it to QuestionMarked.
            gcb_DefaultFacility.SetComboEx(FacilityModel.MakeCbOptions(null, string.Empty, string.Empty, string.Empty, new List<FacilityDto>() { FacilityDto.Select }), AutoCompleteMode.SuggestAppend);
            gcb_DefaultFacility.Set(null, eBsAdditions.QuestionMarked);
            // The handler is attached after Set, so the QuestionMarked value set above is not
            // passed to Gcb_DefaultFacility_SelectedIndexChanged.
            gcb_DefaultFacility.SelectedIndexChanged += Gcb_DefaultFacility_SelectedIndexChanged;
            gb_Finish.Visible = true;
        }
    }
}
