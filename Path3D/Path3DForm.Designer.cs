using System.Windows.Forms.DataVisualization.Charting;
using App.Text;

namespace Path3D {
    partial class Path3DForm : System.Windows.Forms.Form {
        private void InitializeComponent() {
            int deltaHeight = 136;
            this.components = new System.ComponentModel.Container();
            this.ButtonStartStop = new System.Windows.Forms.Button();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.ButtonAction1 = new System.Windows.Forms.Button();
            this.checkBoxGA = new System.Windows.Forms.CheckBox();
            this.checkBoxProgress = new System.Windows.Forms.CheckBox();
            this.dataGridViewBasePoints = new System.Windows.Forms.DataGridView();
            this.ColumnV = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnW = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnX = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnY = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnD = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnE1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnE2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnF1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnF2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnG1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnG2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnH1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnH2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnI1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnI2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnJ1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnJ2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnK1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnK2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnL1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnL2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnM1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnM2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ContextMenuGrid = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.MenuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.MenuItemInsertRow = new System.Windows.Forms.ToolStripMenuItem();
            this.dataGridViewTangents = new System.Windows.Forms.DataGridView();
            this.ColumnR = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnU = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.comboBoxSplineType = new System.Windows.Forms.ComboBox();
            this.LabelInfo1 = new System.Windows.Forms.Label();
            this.LabelInfo2 = new System.Windows.Forms.Label();
            this.textBoxDeltaRange = new System.Windows.Forms.TextBox();
            this.comboBoxMoveType = new System.Windows.Forms.ComboBox();
            this.LabelStatusInfo = new System.Windows.Forms.Label();
            this.dataGridViewRamps = new System.Windows.Forms.DataGridView();
            this.ColumnN1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnN2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnO = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ButtonAction2 = new System.Windows.Forms.Button();
            this.checkBoxEnergy = new System.Windows.Forms.CheckBox();
            this.textBoxDeltaOrientation = new System.Windows.Forms.TextBox();
            this.comboBoxSmoothGrade = new System.Windows.Forms.ComboBox();
            this.LabelInfo3 = new System.Windows.Forms.Label();
            this.checkBoxPath = new System.Windows.Forms.CheckBox();
            this.statusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewBasePoints)).BeginInit();
            this.ContextMenuGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewTangents)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewRamps)).BeginInit();
            this.SuspendLayout();
            // 
            // ButtonStartStop
            // 
            this.ButtonStartStop.Location = new System.Drawing.Point(342, 251 - deltaHeight);
            this.ButtonStartStop.Name = StringTable.StringEntry122();
            this.ButtonStartStop.Size = new System.Drawing.Size(120, 23);
            this.ButtonStartStop.TabIndex = 1;
            this.ButtonStartStop.Text = StringTable.StringEntry098();
            this.ButtonStartStop.UseVisualStyleBackColor = true;
            this.ButtonStartStop.Click += new System.EventHandler(this.OnStartButtonClick);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 300 - deltaHeight);
            this.statusStrip.Name = StringTable.StringEntry034();
            this.statusStrip.Size = new System.Drawing.Size(468, 22);
            this.statusStrip.TabIndex = 2;
            this.statusStrip.Text = StringTable.StringEntry034();
            // 
            // statusLabel
            // 
            this.statusLabel.Name = StringTable.StringEntry035();
            this.statusLabel.Size = new System.Drawing.Size(118, 17);
            this.statusLabel.Text = StringTable.StringEntry035();
            this.statusLabel.TextChanged += new System.EventHandler(this.RefreshStatusBar);
            // 
            // ButtonAction1
            // 
            this.ButtonAction1.Location = new System.Drawing.Point(292, 10);
            this.ButtonAction1.Name = StringTable.StringEntry123();
            this.ButtonAction1.Size = new System.Drawing.Size(168, 23);
            this.ButtonAction1.TabIndex = 0;
            this.ButtonAction1.Text = StringTable.StringEntry124();
            this.ButtonAction1.UseVisualStyleBackColor = true;
            this.ButtonAction1.Click += new System.EventHandler(this.ButtonManual_Click);
            // 
            // checkBoxGA
            // 
            this.checkBoxGA.AutoSize = true;
            this.checkBoxGA.Location = new System.Drawing.Point(277, 253 - deltaHeight);
            this.checkBoxGA.Name = StringTable.StringEntry125();
            this.checkBoxGA.Size = new System.Drawing.Size(63, 17);
            this.checkBoxGA.TabIndex = 3;
            this.checkBoxGA.Text = StringTable.StringEntry126();
            this.checkBoxGA.UseVisualStyleBackColor = true;
            // 
            // checkBoxProgress
            // 
            this.checkBoxProgress.AutoSize = true;
            this.checkBoxProgress.Location = new System.Drawing.Point(417, 276 - deltaHeight);
            this.checkBoxProgress.Name = StringTable.StringEntry127();
            this.checkBoxProgress.Size = new System.Drawing.Size(50, 17);
            this.checkBoxProgress.TabIndex = 4;
            this.checkBoxProgress.Text = StringTable.StringEntry128();
            this.checkBoxProgress.UseVisualStyleBackColor = true;
            this.checkBoxProgress.CheckedChanged += new System.EventHandler(this.OnProgressCheckedChanged);
            // 
            // dataGridViewBasePoints
            // 
            this.dataGridViewBasePoints.AllowDrop = true;
            this.dataGridViewBasePoints.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewBasePoints.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnV,
            this.ColumnW,
            this.ColumnX,
            this.ColumnY,
            this.ColumnD,
            this.ColumnE1,
            this.ColumnE2,
            this.ColumnF1,
            this.ColumnF2,
            this.ColumnG1,
            this.ColumnG2,
            this.ColumnH1,
            this.ColumnH2,
            this.ColumnI1,
            this.ColumnI2,
            this.ColumnJ1,
            this.ColumnJ2,
            this.ColumnK1,
            this.ColumnK2,
            this.ColumnL1,
            this.ColumnL2,
            this.ColumnM1,
            this.ColumnM2});
            this.dataGridViewBasePoints.ContextMenuStrip = this.ContextMenuGrid;
            this.dataGridViewBasePoints.Location = new System.Drawing.Point(12, 31 + deltaHeight);
            this.dataGridViewBasePoints.Name = StringTable.StringEntry129();
            this.dataGridViewBasePoints.Size = new System.Drawing.Size(1024, 130);
            this.dataGridViewBasePoints.TabIndex = 5;
            this.dataGridViewBasePoints.KeyDown += new System.Windows.Forms.KeyEventHandler(this.HandleKeyDown);
            // 
            // ColumnV
            // 
            this.ColumnV.HeaderText = StringTable.StringEntry028();
            this.ColumnV.Name = StringTable.StringEntry130();
            this.ColumnV.ToolTipText = StringTable.StringEntry131();
            this.ColumnV.Width = 42;
            // 
            // ColumnW
            // 
            this.ColumnW.HeaderText = StringTable.StringEntry031();
            this.ColumnW.Name = StringTable.StringEntry132();
            this.ColumnW.ToolTipText = StringTable.StringEntry133();
            this.ColumnW.Width = 42;
            // 
            // ColumnX
            // 
            this.ColumnX.HeaderText = StringTable.StringEntry033();
            this.ColumnX.Name = StringTable.StringEntry134();
            this.ColumnX.ToolTipText = StringTable.StringEntry135();
            this.ColumnX.Width = 42;
            // 
            // ColumnY
            // 
            this.ColumnY.HeaderText = StringTable.StringEntry136();
            this.ColumnY.MinimumWidth = 2;
            this.ColumnY.Name = StringTable.StringEntry136();
            this.ColumnY.ToolTipText = StringTable.StringEntry137();
            this.ColumnY.Width = 42;
            // 
            // ColumnD
            // 
            this.ColumnD.HeaderText = StringTable.StringEntry138();
            this.ColumnD.MinimumWidth = 2;
            this.ColumnD.Name = StringTable.StringEntry138();
            this.ColumnD.ToolTipText = StringTable.StringEntry139();
            this.ColumnD.Width = 42;
            // 
            // ColumnE1
            // 
            this.ColumnE1.HeaderText = StringTable.StringEntry140();
            this.ColumnE1.MinimumWidth = 2;
            this.ColumnE1.Name = StringTable.StringEntry140();
            this.ColumnE1.ToolTipText = StringTable.StringEntry141();
            this.ColumnE1.Width = 42;
            // 
            // ColumnE2
            // 
            this.ColumnE2.HeaderText = StringTable.StringEntry142();
            this.ColumnE2.Name = StringTable.StringEntry143();
            this.ColumnE2.ToolTipText = StringTable.StringEntry144();
            this.ColumnE2.Width = 52;
            // 
            // ColumnF1
            // 
            this.ColumnF1.HeaderText = StringTable.StringEntry145();
            this.ColumnF1.Name = StringTable.StringEntry146();
            this.ColumnF1.ToolTipText = StringTable.StringEntry147();
            this.ColumnF1.Width = 42;
            // 
            // ColumnF2
            // 
            this.ColumnF2.HeaderText = StringTable.StringEntry148();
            this.ColumnF2.MinimumWidth = 2;
            this.ColumnF2.Name = StringTable.StringEntry149();
            this.ColumnF2.ToolTipText = StringTable.StringEntry150();
            this.ColumnF2.Width = 42;
            // 
            // ColumnG1
            // 
            this.ColumnG1.HeaderText = StringTable.StringEntry151();
            this.ColumnG1.Name = StringTable.StringEntry151();
            this.ColumnG1.ToolTipText = StringTable.StringEntry152();
            this.ColumnG1.Width = 50;
            // 
            // ColumnG2
            // 
            this.ColumnG2.HeaderText = StringTable.StringEntry153();
            this.ColumnG2.Name = StringTable.StringEntry153();
            this.ColumnG2.ToolTipText = StringTable.StringEntry154();
            this.ColumnG2.Width = 50;
            // 
            // ColumnH1
            // 
            this.ColumnH1.HeaderText = StringTable.StringEntry155();
            this.ColumnH1.Name = StringTable.StringEntry155();
            this.ColumnH1.ToolTipText = StringTable.StringEntry156();
            this.ColumnH1.Width = 50;
            // 
            // ColumnH2
            // 
            this.ColumnH2.HeaderText = StringTable.StringEntry157();
            this.ColumnH2.Name = StringTable.StringEntry157();
            this.ColumnH2.ToolTipText = StringTable.StringEntry158();
            this.ColumnH2.Width = 50;
            // 
            // ColumnI1
            // 
            this.ColumnI1.HeaderText = StringTable.StringEntry159();
            this.ColumnI1.Name = StringTable.StringEntry159();
            this.ColumnI1.ToolTipText = StringTable.StringEntry160();
            this.ColumnI1.Width = 50;
            // 
            // ColumnI2
            // 
            this.ColumnI2.HeaderText = StringTable.StringEntry161();
            this.ColumnI2.Name = StringTable.StringEntry161();
            this.ColumnI2.ToolTipText = StringTable.StringEntry162();
            this.ColumnI2.Width = 50;
            // 
            // ColumnJ1
            // 
            this.ColumnJ1.HeaderText = StringTable.StringEntry163();
            this.ColumnJ1.Name = StringTable.StringEntry163();
            this.ColumnJ1.ToolTipText = StringTable.StringEntry164();
            this.ColumnJ1.Width = 50;
            // 
            // ColumnJ2
            // 
            this.ColumnJ2.HeaderText = StringTable.StringEntry165();
            this.ColumnJ2.Name = StringTable.StringEntry165();
            this.ColumnJ2.ToolTipText = StringTable.StringEntry166();
            this.ColumnJ2.Width = 50;
            // 
            // ColumnK1
            // 
            this.ColumnK1.HeaderText = StringTable.StringEntry167();
            this.ColumnK1.Name = StringTable.StringEntry167();
            this.ColumnK1.ToolTipText = StringTable.StringEntry168();
            this.ColumnK1.Width = 50;
            // 
            // ColumnK2
            // 
            this.ColumnK2.HeaderText = StringTable.StringEntry169();
            this.ColumnK2.Name = StringTable.StringEntry169();
            this.ColumnK2.ToolTipText = StringTable.StringEntry170();
            this.ColumnK2.Width = 50;
            // 
            // ColumnL1
            // 
            this.ColumnL1.HeaderText = StringTable.StringEntry171();
            this.ColumnL1.Name = StringTable.StringEntry171();
            this.ColumnL1.ToolTipText = StringTable.StringEntry172();
            this.ColumnL1.Width = 50;
            // 
            // ColumnL2
            // 
            this.ColumnL2.HeaderText = StringTable.StringEntry173();
            this.ColumnL2.Name = StringTable.StringEntry173();
            this.ColumnL2.ToolTipText = StringTable.StringEntry174();
            this.ColumnL2.Width = 50;
            // 
            // ColumnM1
            // 
            this.ColumnM1.HeaderText = StringTable.StringEntry175();
            this.ColumnM1.Name = StringTable.StringEntry175();
            this.ColumnM1.ToolTipText = StringTable.StringEntry176();
            this.ColumnM1.Width = 50;
            // 
            // ColumnM2
            // 
            this.ColumnM2.HeaderText = StringTable.StringEntry177();
            this.ColumnM2.Name = StringTable.StringEntry177();
            this.ColumnM2.ToolTipText = StringTable.StringEntry178();
            this.ColumnM2.Width = 50;
            // 
            // ContextMenuGrid
            // 
            this.ContextMenuGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemCopy,
            this.MenuItemPaste,
            this.MenuSeparator,
            this.MenuItemInsertRow});
            this.ContextMenuGrid.Name = StringTable.StringEntry179();
            this.ContextMenuGrid.Size = new System.Drawing.Size(210, 76);
            // 
            // MenuItemCopy
            // 
            this.MenuItemCopy.Name = StringTable.StringEntry180();
            this.MenuItemCopy.Size = new System.Drawing.Size(209, 22);
            this.MenuItemCopy.Text = StringTable.StringEntry181();
            this.MenuItemCopy.Click += new System.EventHandler(this.OnCopyClick);
            // 
            // MenuItemPaste
            // 
            this.MenuItemPaste.Name = StringTable.StringEntry182();
            this.MenuItemPaste.Size = new System.Drawing.Size(209, 22);
            this.MenuItemPaste.Text = StringTable.StringEntry183();
            this.MenuItemPaste.Click += new System.EventHandler(this.OnPasteClick);
            // 
            // MenuSeparator
            // 
            this.MenuSeparator.Name = StringTable.StringEntry184();
            this.MenuSeparator.Size = new System.Drawing.Size(206, 6);
            // 
            // MenuItemInsertRow
            // 
            this.MenuItemInsertRow.Name = StringTable.StringEntry185();
            this.MenuItemInsertRow.Size = new System.Drawing.Size(209, 22);
            this.MenuItemInsertRow.Text = StringTable.StringEntry186();
            this.MenuItemInsertRow.Click += new System.EventHandler(this.InsertRow);
            // 
            // dataGridViewTangents
            // 
            this.dataGridViewTangents.AllowUserToAddRows = false;
            this.dataGridViewTangents.AllowUserToDeleteRows = false;
            this.dataGridViewTangents.AllowUserToOrderColumns = true;
            this.dataGridViewTangents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewTangents.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnR,
            this.ColumnT,
            this.ColumnU});
            this.dataGridViewTangents.Location = new System.Drawing.Point(12, 227 - deltaHeight);
            this.dataGridViewTangents.Name = StringTable.StringEntry187();
            this.dataGridViewTangents.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dataGridViewTangents.Size = new System.Drawing.Size(260, 66);
            this.dataGridViewTangents.TabIndex = 6;
            // 
            // ColumnR
            // 
            this.ColumnR.HeaderText = StringTable.StringEntry188();
            this.ColumnR.Name = StringTable.StringEntry189();
            this.ColumnR.ToolTipText = StringTable.StringEntry190();
            this.ColumnR.Width = 72;
            // 
            // ColumnT
            // 
            this.ColumnT.HeaderText = StringTable.StringEntry191();
            this.ColumnT.Name = StringTable.StringEntry192();
            this.ColumnT.ToolTipText = StringTable.StringEntry193();
            this.ColumnT.Width = 72;
            // 
            // ColumnU
            // 
            this.ColumnU.HeaderText = StringTable.StringEntry194();
            this.ColumnU.Name = StringTable.StringEntry195();
            this.ColumnU.ToolTipText = StringTable.StringEntry196();
            this.ColumnU.Width = 72;
            // 
            // comboBoxSplineType
            // 
            this.comboBoxSplineType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSplineType.FormattingEnabled = true;
            this.comboBoxSplineType.Items.AddRange(new object[] {
            StringTable.StringEntry107(),
            StringTable.StringEntry197(),
            StringTable.StringEntry198(),
            StringTable.StringEntry199(),
            StringTable.StringEntry085()});
            this.comboBoxSplineType.Location = new System.Drawing.Point(79, 12);
            this.comboBoxSplineType.Name = StringTable.StringEntry200();
            this.comboBoxSplineType.Size = new System.Drawing.Size(103, 21);
            this.comboBoxSplineType.TabIndex = 7;
            // 
            // LabelInfo1
            // 
            this.LabelInfo1.AutoSize = true;
            this.LabelInfo1.Location = new System.Drawing.Point(12, 15);
            this.LabelInfo1.Name = StringTable.StringEntry201();
            this.LabelInfo1.Size = new System.Drawing.Size(63, 13);
            this.LabelInfo1.TabIndex = 8;
            this.LabelInfo1.Text = StringTable.StringEntry202();
            // 
            // LabelInfo2
            // 
            this.LabelInfo2.AutoSize = true;
            this.LabelInfo2.Location = new System.Drawing.Point(284, 228 - deltaHeight);
            this.LabelInfo2.Name = StringTable.StringEntry203();
            this.LabelInfo2.Size = new System.Drawing.Size(52, 13);
            this.LabelInfo2.TabIndex = 9;
            this.LabelInfo2.Text = StringTable.StringEntry204();
            this.LabelInfo2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxDeltaRange
            // 
            this.textBoxDeltaRange.Location = new System.Drawing.Point(342, 226 - deltaHeight);
            this.textBoxDeltaRange.Name = StringTable.StringEntry205();
            this.textBoxDeltaRange.Size = new System.Drawing.Size(59, 20);
            this.textBoxDeltaRange.TabIndex = 10;
            // 
            // comboBoxMoveType
            // 
            this.comboBoxMoveType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxMoveType.FormattingEnabled = true;
            this.comboBoxMoveType.Items.AddRange(new object[] {
            StringTable.StringEntry087(),
            StringTable.StringEntry206(),
            StringTable.StringEntry086(),
            StringTable.StringEntry207(),
            StringTable.StringEntry208(),
            StringTable.StringEntry209(),
            StringTable.StringEntry210(),
            StringTable.StringEntry211(),
            StringTable.StringEntry107(),
            StringTable.StringEntry212(),
            StringTable.StringEntry213(),
            StringTable.StringEntry214(),
            StringTable.StringEntry215(),
            StringTable.StringEntry216(),
            StringTable.StringEntry217()});
            this.comboBoxMoveType.Location = new System.Drawing.Point(342, 198 - deltaHeight);
            this.comboBoxMoveType.Name = StringTable.StringEntry218();
            this.comboBoxMoveType.Size = new System.Drawing.Size(120, 21);
            this.comboBoxMoveType.TabIndex = 11;
            // 
            // LabelStatusInfo
            // 
            this.LabelStatusInfo.AutoSize = true;
            this.LabelStatusInfo.Location = new System.Drawing.Point(274, 200 - deltaHeight);
            this.LabelStatusInfo.Name = StringTable.StringEntry219();
            this.LabelStatusInfo.Size = new System.Drawing.Size(61, 13);
            this.LabelStatusInfo.TabIndex = 12;
            this.LabelStatusInfo.Text = StringTable.StringEntry220();
            this.LabelStatusInfo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dataGridViewRamps
            // 
            this.dataGridViewRamps.AllowUserToAddRows = false;
            this.dataGridViewRamps.AllowUserToDeleteRows = false;
            this.dataGridViewRamps.AllowUserToOrderColumns = true;
            this.dataGridViewRamps.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewRamps.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnN1,
            this.ColumnN2,
            this.ColumnO});
            this.dataGridViewRamps.Location = new System.Drawing.Point(12, 177 - deltaHeight);
            this.dataGridViewRamps.Name = StringTable.StringEntry221();
            this.dataGridViewRamps.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dataGridViewRamps.Size = new System.Drawing.Size(260, 44);
            this.dataGridViewRamps.TabIndex = 13;
            // 
            // ColumnN1
            // 
            this.ColumnN1.HeaderText = StringTable.StringEntry222();
            this.ColumnN1.Name = StringTable.StringEntry222();
            this.ColumnN1.ToolTipText = StringTable.StringEntry223();
            this.ColumnN1.Width = 72;
            // 
            // ColumnN2
            // 
            this.ColumnN2.HeaderText = StringTable.StringEntry224();
            this.ColumnN2.Name = StringTable.StringEntry225();
            this.ColumnN2.ToolTipText = StringTable.StringEntry226();
            this.ColumnN2.Width = 72;
            // 
            // ColumnO
            // 
            this.ColumnO.HeaderText = StringTable.StringEntry227();
            this.ColumnO.Name = StringTable.StringEntry228();
            this.ColumnO.ToolTipText = StringTable.StringEntry229();
            this.ColumnO.Width = 72;
            // 
            // ButtonAction2
            // 
            this.ButtonAction2.Location = new System.Drawing.Point(292, 10);
            this.ButtonAction2.Name = StringTable.StringEntry230();
            this.ButtonAction2.Size = new System.Drawing.Size(168, 23);
            this.ButtonAction2.TabIndex = 14;
            this.ButtonAction2.Text = StringTable.StringEntry231();
            this.ButtonAction2.UseVisualStyleBackColor = true;
            this.ButtonAction2.Click += new System.EventHandler(this.ButtonCAM_Click);
            // 
            // checkBoxEnergy
            // 
            this.checkBoxEnergy.AutoSize = true;
            this.checkBoxEnergy.Location = new System.Drawing.Point(343, 276 - deltaHeight);
            this.checkBoxEnergy.Name = StringTable.StringEntry232();
            this.checkBoxEnergy.Size = new System.Drawing.Size(59, 17);
            this.checkBoxEnergy.TabIndex = 15;
            this.checkBoxEnergy.Text = StringTable.StringEntry233();
            this.checkBoxEnergy.UseVisualStyleBackColor = true;
            // 
            // textBoxDeltaOrientation
            // 
            this.textBoxDeltaOrientation.Location = new System.Drawing.Point(403, 226 - deltaHeight);
            this.textBoxDeltaOrientation.Name = StringTable.StringEntry234();
            this.textBoxDeltaOrientation.Size = new System.Drawing.Size(59, 20);
            this.textBoxDeltaOrientation.TabIndex = 16;
            // 
            // comboBoxSmoothGrade
            // 
            this.comboBoxSmoothGrade.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSmoothGrade.FormattingEnabled = true;
            this.comboBoxSmoothGrade.Items.AddRange(new object[] {
            StringTable.StringEntry087(),
            StringTable.StringEntry206(),
            StringTable.StringEntry086(),
            StringTable.StringEntry207(),
            StringTable.StringEntry208(),
            StringTable.StringEntry210(),
            StringTable.StringEntry209(),
            StringTable.StringEntry211(),
            StringTable.StringEntry107(),
            StringTable.StringEntry212(),
            StringTable.StringEntry213(),
            StringTable.StringEntry214(),
            StringTable.StringEntry215(),
            StringTable.StringEntry216(),
            StringTable.StringEntry217()});
            this.comboBoxSmoothGrade.Location = new System.Drawing.Point(342, 176 - deltaHeight);
            this.comboBoxSmoothGrade.Name = StringTable.StringEntry235();
            this.comboBoxSmoothGrade.Size = new System.Drawing.Size(120, 21);
            this.comboBoxSmoothGrade.TabIndex = 22;
            // 
            // LabelInfo3
            // 
            this.LabelInfo3.Location = new System.Drawing.Point(279, 176 - deltaHeight);
            this.LabelInfo3.Name = StringTable.StringEntry236();
            this.LabelInfo3.Size = new System.Drawing.Size(58, 24);
            this.LabelInfo3.TabIndex = 23;
            this.LabelInfo3.Text = StringTable.StringEntry142();
            this.LabelInfo3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkBoxPath
            // 
            this.checkBoxPath.AutoSize = true;
            this.checkBoxPath.Location = new System.Drawing.Point(277, 275 - deltaHeight);
            this.checkBoxPath.Name = StringTable.StringEntry237();
            this.checkBoxPath.Size = new System.Drawing.Size(48, 17);
            this.checkBoxPath.TabIndex = 24;
            this.checkBoxPath.Text = StringTable.StringEntry238();
            this.checkBoxPath.UseVisualStyleBackColor = true;
            // 
            // Path3DForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(468, 322);
            this.Controls.Add(this.checkBoxPath);
            this.Controls.Add(this.comboBoxSmoothGrade);
            this.Controls.Add(this.LabelInfo3);
            this.Controls.Add(this.textBoxDeltaOrientation);
            this.Controls.Add(this.checkBoxEnergy);
            this.Controls.Add(this.ButtonAction2);
            this.Controls.Add(this.dataGridViewRamps);
            this.Controls.Add(this.LabelStatusInfo);
            this.Controls.Add(this.comboBoxMoveType);
            this.Controls.Add(this.textBoxDeltaRange);
            this.Controls.Add(this.LabelInfo2);
            this.Controls.Add(this.LabelInfo1);
            this.Controls.Add(this.comboBoxSplineType);
            this.Controls.Add(this.dataGridViewTangents);
            this.Controls.Add(this.dataGridViewBasePoints);
            this.Controls.Add(this.checkBoxProgress);
            this.Controls.Add(this.checkBoxGA);
            this.Controls.Add(this.ButtonAction1);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.ButtonStartStop);
            this.Name = StringTable.StringEntry239();
            this.Text = StringTable.StringEntry003();
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HideInsteadOfClosing);
            this.Load += new System.EventHandler(this.SetupToolTips);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewBasePoints)).EndInit();
            this.ContextMenuGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewTangents)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewRamps)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void SetupToolTips(object sender, System.EventArgs e) {
            this.statusStrip.BringToFront();
            System.Windows.Forms.ToolTip ToolTip9 = new System.Windows.Forms.ToolTip();
            ToolTip9.SetToolTip(this.checkBoxPath, StringTable.StringEntry240());

            System.Windows.Forms.ToolTip ToolTip8 = new System.Windows.Forms.ToolTip();
            ToolTip8.SetToolTip(this.textBoxDeltaOrientation, StringTable.StringEntry241());

            System.Windows.Forms.ToolTip ToolTip7 = new System.Windows.Forms.ToolTip();
            ToolTip7.SetToolTip(this.textBoxDeltaRange, StringTable.StringEntry242());

            System.Windows.Forms.ToolTip ToolTip6 = new System.Windows.Forms.ToolTip();
            ToolTip6.SetToolTip(this.checkBoxGA, StringTable.StringEntry243());

            System.Windows.Forms.ToolTip ToolTip5 = new System.Windows.Forms.ToolTip();
            ToolTip5.SetToolTip(this.checkBoxEnergy, StringTable.StringEntry244());

            System.Windows.Forms.ToolTip ToolTip = new System.Windows.Forms.ToolTip();
            ToolTip.SetToolTip(this.checkBoxProgress, StringTable.StringEntry245());



        }
    }
}
