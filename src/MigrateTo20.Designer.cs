using System.Drawing;
using System.Windows.Forms;

namespace MigrateToxLab20
{
    partial class MigrateTo20
    {
        /// <summary>Clean up any resources being used.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.err = new ErrorProvider(this.components);
            this.label16 = new Label();
            this.label15 = new Label();
            this.gb_Migration = new GroupBox();
            this.label7 = new Label();
            this.label19 = new Label();
            this.cb_UpdateCustomer = new ComboBox();
            this.label10 = new Label();
            this.ntb_SyncServerPort = new xWidgets.numericTextBox();
            this.ckb_Backup = new CheckBox();
            this.btn_ConfirmationNext = new Button();
            this.btnContinue = new Button();
            this.btn_Step1Cancel = new Button();
            this.Pb_Download = new ProgressBar();
            this.rtb_Progress = new RichTextBox();
            this.btn_NextToDetail = new Button();
            this.gb_PickFacility = new GroupBox();
            this.label18 = new Label();
            this.fg_PickFacility = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.lbl_PickFacilityError = new Label();
            this.btn_PickFacility = new Button();
            this.gb_FacilityInfo = new GroupBox();
            this.label4 = new Label();
            this.fg_Facilities = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.lbl_FacilityError = new Label();
            this.btn_FacilitySpecificNext = new Button();
            this.gb_FirstAdmin = new GroupBox();
            this.label27 = new Label();
            this.tb_Ucode = new TextBox();
            this.label28 = new Label();
            this.tb_Fname = new TextBox();
            this.label30 = new Label();
            this.tb_Lname = new TextBox();
            this.label31 = new Label();
            this.tb_User = new TextBox();
            this.label32 = new Label();
            this.tb_Password = new TextBox();
            this.label33 = new Label();
            this.tb_ConfirmPW = new TextBox();
            this.btn_NewAdminDone = new Button();
            this.gb_Devices = new GroupBox();
            this.label3 = new Label();
            this.fg_Devices = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.lbl_Error = new Label();
            this.btn_DevicesNext = new Button();
            this.gb_FacilityUsers = new GroupBox();
            this.label5 = new Label();
            this.fg_Users = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.lbl_UserError = new Label();
            this.btn_UserNext = new Button();
            this.gb_Locations = new GroupBox();
            this.label6 = new Label();
            this.fg_Locations = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.lbl_LocationError = new Label();
            this.btn_LocationNext = new Button();
            this.gb_Physicians = new GroupBox();
            this.label17 = new Label();
            this.fg_Physicians = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.lbl_PhysicianError = new Label();
            this.btn_PhysicianNext = new Button();
            this.gb_UserStations = new GroupBox();
            this.label2 = new Label();
            this.fg_Clients = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.lbl_ClientError = new Label();
            this.btn_ClientNext = new Button();
            this.gb_Finish = new GroupBox();
            this.lbl_SetDefaultFacility1 = new Label();
            this.gcb_DefaultFacility = new xWidgets.GenericComboBoxEx();
            this.lbl_SetDefaultFacility2 = new Label();
            this.lbl_SetDefaultFacility3 = new Label();
            this.label1 = new Label();
            this.label9 = new Label();
            this.pb_Item = new ProgressBar();
            this.btn_Finish = new Button();
            this.gb_MigrationDone = new GroupBox();
            this.label14 = new Label();
            this.label8 = new Label();
            this.lbl_LogFile = new Label();
            this.btn_Done = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.err)).BeginInit();
            this.SuspendLayout();
            this.err.ContainerControl = this;
            // form header
            this.label16.AutoSize = true; this.label16.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold); this.label16.Location = new Point(12, 12); this.label16.Name = "label16"; this.label16.Text = "Migrate to xLab 20";
            this.label15.AutoSize = true; this.label15.Location = new Point(14, 45); this.label15.Name = "label15"; this.label15.Text = "Backs up this site, moves xLab 19 to version 20, then assigns its records to facilities.";
            // gb_Migration (first page)
            this.gb_Migration.Location = new Point(12, 75); this.gb_Migration.Name = "gb_Migration"; this.gb_Migration.Size = new Size(978, 180); this.gb_Migration.Text = "Migration";
            this.gb_Migration.Controls.AddRange(new Control[] { this.label7, this.label19, this.cb_UpdateCustomer, this.label10, this.ntb_SyncServerPort, this.ckb_Backup, this.btn_ConfirmationNext, this.btn_NextToDetail, this.btnContinue, this.btn_Step1Cancel });
            this.label7.AutoSize = true; this.label7.Location = new Point(20, 25); this.label7.Name = "label7"; this.label7.Text = "Select the customer whose update scripts to run and the SyncServer port, then click Migrate Customer.";
            this.label19.AutoSize = true; this.label19.Location = new Point(20, 60); this.label19.Name = "label19"; this.label19.Text = "Customer";
            this.cb_UpdateCustomer.DropDownStyle = ComboBoxStyle.DropDownList; this.cb_UpdateCustomer.Location = new Point(140, 57); this.cb_UpdateCustomer.Name = "cb_UpdateCustomer"; this.cb_UpdateCustomer.Size = new Size(300, 21);
            this.label10.AutoSize = true; this.label10.Location = new Point(20, 95); this.label10.Name = "label10"; this.label10.Text = "SyncServer Port";
            this.ntb_SyncServerPort.Location = new Point(140, 92); this.ntb_SyncServerPort.Name = "ntb_SyncServerPort"; this.ntb_SyncServerPort.Size = new Size(100, 20);
            this.ckb_Backup.AutoSize = true; this.ckb_Backup.Checked = true; this.ckb_Backup.Location = new Point(140, 125); this.ckb_Backup.Name = "ckb_Backup"; this.ckb_Backup.Text = "Backup";
            this.btn_ConfirmationNext.Location = new Point(580, 140); this.btn_ConfirmationNext.Name = "btn_ConfirmationNext"; this.btn_ConfirmationNext.Size = new Size(110, 28); this.btn_ConfirmationNext.Text = "Migrate";
            this.btn_ConfirmationNext.Click += this.btn_ConfirmationNext_Click;
            this.btnContinue.Location = new Point(700, 140); this.btnContinue.Name = "btnContinue"; this.btnContinue.Size = new Size(130, 28); this.btnContinue.Text = "Migrate Customer";
            this.btnContinue.Click += this.btnContinue_Click;
            this.btn_Step1Cancel.Location = new Point(840, 140); this.btn_Step1Cancel.Name = "btn_Step1Cancel"; this.btn_Step1Cancel.Size = new Size(110, 28); this.btn_Step1Cancel.Text = "Cancel";
            this.btn_Step1Cancel.Click += this.btn_Step1Cancel_Click;
            // progress on the form
            this.Pb_Download.Location = new Point(12, 262); this.Pb_Download.Name = "Pb_Download"; this.Pb_Download.Size = new Size(979, 18);
            this.rtb_Progress.BackColor = Color.White; this.rtb_Progress.Location = new Point(12, 286); this.rtb_Progress.Name = "rtb_Progress"; this.rtb_Progress.ReadOnly = true; this.rtb_Progress.Size = new Size(979, 358); this.rtb_Progress.Text = "";
            this.btn_NextToDetail.Location = new Point(580, 140); this.btn_NextToDetail.Name = "btn_NextToDetail"; this.btn_NextToDetail.Size = new Size(110, 28); this.btn_NextToDetail.Text = "Next"; this.btn_NextToDetail.Visible = false;
            this.btn_NextToDetail.Click += this.btn_NextToDetail_Click;
            // gb_PickFacility (over the progress box)
            this.gb_PickFacility.Location = new Point(12, 286); this.gb_PickFacility.Name = "gb_PickFacility"; this.gb_PickFacility.Size = new Size(979, 358); this.gb_PickFacility.Text = "Default Facility"; this.gb_PickFacility.Visible = false;
            this.gb_PickFacility.Controls.AddRange(new Control[] { this.label18, this.fg_PickFacility, this.lbl_PickFacilityError, this.btn_PickFacility });
            this.label18.AutoSize = true; this.label18.Location = new Point(15, 25); this.label18.Name = "label18"; this.label18.Text = "This site has more than one facility. Check the facility to use where none is assigned, then click Pick.";
            this.fg_PickFacility.Location = new Point(15, 50); this.fg_PickFacility.Name = "fg_PickFacility"; this.fg_PickFacility.Size = new Size(949, 250);
            this.lbl_PickFacilityError.AutoSize = true; this.lbl_PickFacilityError.ForeColor = Color.Red; this.lbl_PickFacilityError.Location = new Point(15, 318); this.lbl_PickFacilityError.Name = "lbl_PickFacilityError"; this.lbl_PickFacilityError.Text = "Check one facility first."; this.lbl_PickFacilityError.Visible = false;
            this.btn_PickFacility.Location = new Point(854, 312); this.btn_PickFacility.Name = "btn_PickFacility"; this.btn_PickFacility.Size = new Size(110, 28); this.btn_PickFacility.Text = "Pick";
            this.btn_PickFacility.Click += this.btn_PickFacility_Click;
            // gb_FacilityInfo
            this.gb_FacilityInfo.Location = new Point(12, 75); this.gb_FacilityInfo.Name = "gb_FacilityInfo"; this.gb_FacilityInfo.Size = new Size(981, 628); this.gb_FacilityInfo.Text = "Facility Administrators"; this.gb_FacilityInfo.Visible = false;
            this.gb_FacilityInfo.Controls.AddRange(new Control[] { this.gb_FirstAdmin, this.label4, this.fg_Facilities, this.lbl_FacilityError, this.btn_FacilitySpecificNext });
            this.label4.AutoSize = true; this.label4.Location = new Point(20, 25); this.label4.Name = "label4"; this.label4.Text = "Each facility needs a System Administrator: click a facility's row and enter one. When every row is Completed, click Next.";
            this.fg_Facilities.Location = new Point(20, 50); this.fg_Facilities.Name = "fg_Facilities"; this.fg_Facilities.Size = new Size(940, 270);
            this.lbl_FacilityError.AutoSize = true; this.lbl_FacilityError.ForeColor = Color.Red; this.lbl_FacilityError.Location = new Point(580, 592); this.lbl_FacilityError.Name = "lbl_FacilityError"; this.lbl_FacilityError.Text = "Every facility needs an administrator."; this.lbl_FacilityError.Visible = false;
            this.btn_FacilitySpecificNext.Location = new Point(850, 585); this.btn_FacilitySpecificNext.Name = "btn_FacilitySpecificNext"; this.btn_FacilitySpecificNext.Size = new Size(110, 28); this.btn_FacilitySpecificNext.Text = "Next";
            this.btn_FacilitySpecificNext.Click += this.btn_FacilitySpecificNext_Click;
            // gb_FirstAdmin (inside gb_FacilityInfo)
            this.gb_FirstAdmin.Location = new Point(23, 336); this.gb_FirstAdmin.Name = "gb_FirstAdmin"; this.gb_FirstAdmin.Size = new Size(522, 286); this.gb_FirstAdmin.Text = "New System Administrator"; this.gb_FirstAdmin.Visible = false;
            this.gb_FirstAdmin.Controls.AddRange(new Control[] { this.label27, this.tb_Ucode, this.label28, this.tb_Fname, this.label30, this.tb_Lname, this.label31, this.tb_User, this.label32, this.tb_Password, this.label33, this.tb_ConfirmPW, this.btn_NewAdminDone });
            this.label27.AutoSize = true; this.label27.Location = new Point(20, 33); this.label27.Name = "label27"; this.label27.Text = "User Code";
            this.tb_Ucode.Location = new Point(170, 30); this.tb_Ucode.Name = "tb_Ucode"; this.tb_Ucode.Size = new Size(300, 20);
            this.label28.AutoSize = true; this.label28.Location = new Point(20, 68); this.label28.Name = "label28"; this.label28.Text = "First Name";
            this.tb_Fname.Location = new Point(170, 65); this.tb_Fname.Name = "tb_Fname"; this.tb_Fname.Size = new Size(300, 20);
            this.label30.AutoSize = true; this.label30.Location = new Point(20, 103); this.label30.Name = "label30"; this.label30.Text = "Last Name";
            this.tb_Lname.Location = new Point(170, 100); this.tb_Lname.Name = "tb_Lname"; this.tb_Lname.Size = new Size(300, 20);
            this.label31.AutoSize = true; this.label31.Location = new Point(20, 138); this.label31.Name = "label31"; this.label31.Text = "Login";
            this.tb_User.Location = new Point(170, 135); this.tb_User.Name = "tb_User"; this.tb_User.Size = new Size(300, 20);
            this.label32.AutoSize = true; this.label32.Location = new Point(20, 173); this.label32.Name = "label32"; this.label32.Text = "Password";
            this.tb_Password.Location = new Point(170, 170); this.tb_Password.Name = "tb_Password"; this.tb_Password.PasswordChar = '*'; this.tb_Password.Size = new Size(300, 20);
            this.label33.AutoSize = true; this.label33.Location = new Point(20, 208); this.label33.Name = "label33"; this.label33.Text = "Confirm Password";
            this.tb_ConfirmPW.Location = new Point(170, 205); this.tb_ConfirmPW.Name = "tb_ConfirmPW"; this.tb_ConfirmPW.PasswordChar = '*'; this.tb_ConfirmPW.Size = new Size(300, 20);
            this.btn_NewAdminDone.Location = new Point(360, 243); this.btn_NewAdminDone.Name = "btn_NewAdminDone"; this.btn_NewAdminDone.Size = new Size(110, 28); this.btn_NewAdminDone.Text = "Done";
            this.btn_NewAdminDone.Click += this.btn_NewAdminDone_Click;
            this.gb_Devices.Location = new Point(12, 75); this.gb_Devices.Name = "gb_Devices"; this.gb_Devices.Size = new Size(981, 628); this.gb_Devices.Text = "Devices"; this.gb_Devices.Visible = false;
            this.gb_Devices.Controls.AddRange(new Control[] { this.label3, this.fg_Devices, this.lbl_Error, this.btn_DevicesNext });
            this.label3.AutoSize = true; this.label3.Location = new Point(20, 25); this.label3.Name = "label3"; this.label3.Text = "Assign each device to its facility: click its Facility cell.";
            this.fg_Devices.Location = new Point(20, 50); this.fg_Devices.Name = "fg_Devices"; this.fg_Devices.Size = new Size(940, 520);
            this.lbl_Error.AutoSize = true; this.lbl_Error.ForeColor = Color.Red; this.lbl_Error.Location = new Point(580, 592); this.lbl_Error.Name = "lbl_Error"; this.lbl_Error.Text = "Every device needs a facility."; this.lbl_Error.Visible = false;
            this.btn_DevicesNext.Location = new Point(850, 585); this.btn_DevicesNext.Name = "btn_DevicesNext"; this.btn_DevicesNext.Size = new Size(110, 28); this.btn_DevicesNext.Text = "Next";
            this.btn_DevicesNext.Click += this.btn_DevicesNext_Click;
            this.gb_FacilityUsers.Location = new Point(12, 75); this.gb_FacilityUsers.Name = "gb_FacilityUsers"; this.gb_FacilityUsers.Size = new Size(981, 628); this.gb_FacilityUsers.Text = "Users"; this.gb_FacilityUsers.Visible = false;
            this.gb_FacilityUsers.Controls.AddRange(new Control[] { this.label5, this.fg_Users, this.lbl_UserError, this.btn_UserNext });
            this.label5.AutoSize = true; this.label5.Location = new Point(20, 25); this.label5.Name = "label5"; this.label5.Text = "Assign each user to its facility: click its Facility cell.";
            this.fg_Users.Location = new Point(20, 50); this.fg_Users.Name = "fg_Users"; this.fg_Users.Size = new Size(940, 520);
            this.lbl_UserError.AutoSize = true; this.lbl_UserError.ForeColor = Color.Red; this.lbl_UserError.Location = new Point(580, 592); this.lbl_UserError.Name = "lbl_UserError"; this.lbl_UserError.Text = "Every user needs a facility."; this.lbl_UserError.Visible = false;
            this.btn_UserNext.Location = new Point(850, 585); this.btn_UserNext.Name = "btn_UserNext"; this.btn_UserNext.Size = new Size(110, 28); this.btn_UserNext.Text = "Next";
            this.btn_UserNext.Click += this.btn_UserNext_Click;
            this.gb_Locations.Location = new Point(12, 75); this.gb_Locations.Name = "gb_Locations"; this.gb_Locations.Size = new Size(981, 628); this.gb_Locations.Text = "Locations"; this.gb_Locations.Visible = false;
            this.gb_Locations.Controls.AddRange(new Control[] { this.label6, this.fg_Locations, this.lbl_LocationError, this.btn_LocationNext });
            this.label6.AutoSize = true; this.label6.Location = new Point(20, 25); this.label6.Name = "label6"; this.label6.Text = "Assign each location to its facility: click its Facility cell.";
            this.fg_Locations.Location = new Point(20, 50); this.fg_Locations.Name = "fg_Locations"; this.fg_Locations.Size = new Size(940, 520);
            this.lbl_LocationError.AutoSize = true; this.lbl_LocationError.ForeColor = Color.Red; this.lbl_LocationError.Location = new Point(580, 592); this.lbl_LocationError.Name = "lbl_LocationError"; this.lbl_LocationError.Text = "Every location needs a facility."; this.lbl_LocationError.Visible = false;
            this.btn_LocationNext.Location = new Point(850, 585); this.btn_LocationNext.Name = "btn_LocationNext"; this.btn_LocationNext.Size = new Size(110, 28); this.btn_LocationNext.Text = "Next";
            this.btn_LocationNext.Click += this.btn_LocationNext_Click;
            this.gb_Physicians.Location = new Point(12, 75); this.gb_Physicians.Name = "gb_Physicians"; this.gb_Physicians.Size = new Size(981, 628); this.gb_Physicians.Text = "Physicians"; this.gb_Physicians.Visible = false;
            this.gb_Physicians.Controls.AddRange(new Control[] { this.label17, this.fg_Physicians, this.lbl_PhysicianError, this.btn_PhysicianNext });
            this.label17.AutoSize = true; this.label17.Location = new Point(20, 25); this.label17.Name = "label17"; this.label17.Text = "Assign each physician to its facility: click its Facility cell.";
            this.fg_Physicians.Location = new Point(20, 50); this.fg_Physicians.Name = "fg_Physicians"; this.fg_Physicians.Size = new Size(940, 520);
            this.lbl_PhysicianError.AutoSize = true; this.lbl_PhysicianError.ForeColor = Color.Red; this.lbl_PhysicianError.Location = new Point(580, 592); this.lbl_PhysicianError.Name = "lbl_PhysicianError"; this.lbl_PhysicianError.Text = "Every physician needs a facility."; this.lbl_PhysicianError.Visible = false;
            this.btn_PhysicianNext.Location = new Point(850, 585); this.btn_PhysicianNext.Name = "btn_PhysicianNext"; this.btn_PhysicianNext.Size = new Size(110, 28); this.btn_PhysicianNext.Text = "Next";
            this.btn_PhysicianNext.Click += this.btn_PhysicianNext_Click;
            this.gb_UserStations.Location = new Point(12, 75); this.gb_UserStations.Name = "gb_UserStations"; this.gb_UserStations.Size = new Size(981, 628); this.gb_UserStations.Text = "User Stations"; this.gb_UserStations.Visible = false;
            this.gb_UserStations.Controls.AddRange(new Control[] { this.label2, this.fg_Clients, this.lbl_ClientError, this.btn_ClientNext });
            this.label2.AutoSize = true; this.label2.Location = new Point(20, 25); this.label2.Name = "label2"; this.label2.Text = "Assign each workstation to its facility: click its Facility cell.";
            this.fg_Clients.Location = new Point(20, 50); this.fg_Clients.Name = "fg_Clients"; this.fg_Clients.Size = new Size(940, 520);
            this.lbl_ClientError.AutoSize = true; this.lbl_ClientError.ForeColor = Color.Red; this.lbl_ClientError.Location = new Point(580, 592); this.lbl_ClientError.Name = "lbl_ClientError"; this.lbl_ClientError.Text = "Every workstation needs a facility."; this.lbl_ClientError.Visible = false;
            this.btn_ClientNext.Location = new Point(850, 585); this.btn_ClientNext.Name = "btn_ClientNext"; this.btn_ClientNext.Size = new Size(110, 28); this.btn_ClientNext.Text = "Next";
            this.btn_ClientNext.Click += this.btn_ClientNext_Click;
            // gb_Finish
            this.gb_Finish.Location = new Point(12, 75); this.gb_Finish.Name = "gb_Finish"; this.gb_Finish.Size = new Size(984, 302); this.gb_Finish.Text = "Finish"; this.gb_Finish.Visible = false;
            this.gb_Finish.Controls.AddRange(new Control[] { this.lbl_SetDefaultFacility1, this.gcb_DefaultFacility, this.lbl_SetDefaultFacility2, this.lbl_SetDefaultFacility3, this.label1, this.label9, this.pb_Item, this.btn_Finish });
            this.lbl_SetDefaultFacility1.AutoSize = true; this.lbl_SetDefaultFacility1.Location = new Point(20, 33); this.lbl_SetDefaultFacility1.Name = "lbl_SetDefaultFacility1"; this.lbl_SetDefaultFacility1.Text = "Default Facility";
            this.gcb_DefaultFacility.Location = new Point(150, 30); this.gcb_DefaultFacility.Name = "gcb_DefaultFacility"; this.gcb_DefaultFacility.Size = new Size(300, 21);
            this.lbl_SetDefaultFacility2.AutoSize = true; this.lbl_SetDefaultFacility2.Location = new Point(475, 33); this.lbl_SetDefaultFacility2.Name = "lbl_SetDefaultFacility2"; this.lbl_SetDefaultFacility2.Text = "The facility used where none is assigned.";
            this.lbl_SetDefaultFacility3.AutoSize = true; this.lbl_SetDefaultFacility3.Location = new Point(150, 60); this.lbl_SetDefaultFacility3.Name = "lbl_SetDefaultFacility3"; this.lbl_SetDefaultFacility3.Text = "Select one before clicking Finish.";
            this.label1.AutoSize = true; this.label1.Location = new Point(20, 105); this.label1.Name = "label1"; this.label1.Text = "Click Finish to save the facility assignments and complete the migration.";
            this.label9.AutoSize = true; this.label9.Location = new Point(20, 143); this.label9.Name = "label9"; this.label9.Text = "Progress";
            this.pb_Item.Location = new Point(150, 140); this.pb_Item.Name = "pb_Item"; this.pb_Item.Size = new Size(810, 20);
            this.btn_Finish.Location = new Point(850, 255); this.btn_Finish.Name = "btn_Finish"; this.btn_Finish.Size = new Size(110, 28); this.btn_Finish.Text = "Finish";
            this.btn_Finish.Click += this.btn_Finish_Click;
            // gb_MigrationDone
            this.gb_MigrationDone.Location = new Point(12, 75); this.gb_MigrationDone.Name = "gb_MigrationDone"; this.gb_MigrationDone.Size = new Size(984, 302); this.gb_MigrationDone.Text = "Migration Complete"; this.gb_MigrationDone.Visible = false;
            this.gb_MigrationDone.Controls.AddRange(new Control[] { this.label14, this.label8, this.lbl_LogFile, this.btn_Done });
            this.label14.AutoSize = true; this.label14.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold); this.label14.Location = new Point(20, 30); this.label14.Name = "label14"; this.label14.Text = "The migration to xLab 20 is complete.";
            this.label8.AutoSize = true; this.label8.Location = new Point(20, 75); this.label8.Name = "label8"; this.label8.Text = "Log file";
            this.lbl_LogFile.AutoSize = true; this.lbl_LogFile.Location = new Point(150, 75); this.lbl_LogFile.Name = "lbl_LogFile"; this.lbl_LogFile.Text = "TorsaLor\\MigrateLog";
            this.btn_Done.Location = new Point(850, 255); this.btn_Done.Name = "btn_Done"; this.btn_Done.Size = new Size(110, 28); this.btn_Done.Text = "Done";
            this.btn_Done.Click += this.btn_Done_Click;
            // MigrateTo20 (pages first: they lie over the progress box)
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(1004, 721);
            this.Controls.AddRange(new Control[] { this.gb_PickFacility, this.gb_Finish, this.gb_MigrationDone, this.gb_FacilityInfo, this.gb_Devices, this.gb_FacilityUsers, this.gb_Locations, this.gb_Physicians, this.gb_UserStations, this.gb_Migration, this.Pb_Download, this.rtb_Progress, this.label15, this.label16 });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MigrateTo20";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Migrate to xLab 20";
            this.Shown += this.MigrateTo20_Shown;
            ((System.ComponentModel.ISupportInitialize)(this.err)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
