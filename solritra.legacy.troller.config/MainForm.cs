/*
 * Shows and edits the settings that INIFile keeps, registers a scheduling plugin and publishes the
 * resource profiles picked in a grid. The constructor lays out the controls, fills the fields from
 * the settings file and fills the grid from the profile file with every row picked. Each button
 * runs its action through addButton, which turns any exception into a status line message. On each
 * click the actions build their own INIFile, REST client or plugin, and they share no state but
 * the controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.misc;
using solritra.legacy.troller.common.plugin;
using solritra.legacy.troller.common.rest;

namespace solritra.legacy.troller.config
{
    /// <summary>
    /// The config tool's window: the SOLRITRA connection settings, the scheduling plugin's
    /// registration and the resource profiles. Outcomes and errors go to the status line.
    /// </summary>
    public class MainForm : Form
    {
        private TextBox urlBox = new TextBox { Name = "url" };
        private TextBox userBox = new TextBox { Name = "user" };
        private TextBox passwordBox = new TextBox { Name = "password", UseSystemPasswordChar = true };
        private TextBox trollerBox = new TextBox { Name = "troller" };
        private ComboBox pluginBox = new ComboBox { Name = "plugin" };
        private DataGridView profileGrid = new DataGridView { Name = "profiles" };
        private Label status = new Label { Name = "status", AutoSize = false };

        public MainForm()
        {
            Text = "SOLRITRA Legacy Troller configuration";
            ClientSize = new Size(560, 520);

            addRow("SOLRITRA URL", urlBox, 10);
            addRow("User", userBox, 40);
            addRow("Password", passwordBox, 70);
            addRow("Troller ID", trollerBox, 100);
            addButton("Test", 130, 130, testConnection);
            addButton("Save", 220, 130, saveSettings);

            addRow("Plugin", pluginBox, 175);
            // The list only offers names; the plugin used is whatever pluginBox.Text holds, since
            // the default drop-down style also accepts a typed name.
            pluginBox.Items.AddRange(new object[] { PluginConstants.EXCHANGE_2010, PluginConstants.EXCHANGE_EWS,
                PluginConstants.PEOPLECUBE, PluginConstants.LOTUSNOTES, PluginConstants.LOTUSDOMINO, PluginConstants.GROUPWISE,
                PluginConstants.PLANON, PluginConstants.R25, "SOLRITRAStubPlugin" });
            addButton("Register", 130, 205, registerPlugin);

            // The pick column gets the check box header, whose clicks reach pickAll with column
            // index 0.
            DataGridViewCheckBoxColumn pick = new DataGridViewCheckBoxColumn { Name = "pick", HeaderText = "", Width = 40 };
            DataGridViewCheckBoxHeaderCell header = new DataGridViewCheckBoxHeaderCell();
            header.OnCheckBoxClicked += pickAll;
            pick.HeaderCell = header;
            profileGrid.Columns.Add(pick);
            profileGrid.Columns.Add("externalId", "External id");
            profileGrid.Columns.Add("friendlyName", "Name");
            // Column 2 is the name column, which takes the width left over by the two fixed
            // columns.
            profileGrid.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            profileGrid.SetBounds(10, 250, 540, 190);
            Controls.Add(profileGrid);
            addButton("Publish", 10, 450, publishProfiles);
            status.SetBounds(10, 485, 540, 30);
            Controls.Add(status);

            INIFile ini = new INIFile(INIFile.configFile);
            urlBox.Text = ini.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL);
            userBox.Text = ini.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_USER);
            passwordBox.Text = Encryption.Decrypt(ini.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_PASSWORD));
            trollerBox.Text = ini.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_TROLLER_ID);
            pluginBox.Text = ini.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Name");
            foreach (resourceProfile profile in readProfiles())
            {
                // Every row starts picked, so pressing Publish without changes sends every profile
                // of the file again.
                profileGrid.Rows.Add(true, profile.externalId, profile.friendlyName);
            }
        }

        private void addRow(string label, Control field, int y)
        {
            Controls.Add(new Label { Text = label, Location = new Point(10, y + 3), AutoSize = true });
            field.SetBounds(130, y, 420, 24);
            Controls.Add(field);
        }

        private void addButton(string text, int x, int y, Action action)
        {
            Button button = new Button { Name = text, Text = text, Location = new Point(x, y), Width = 80 };
            // Any exception from the action replaces the status line with the button text and the
            // message, for example "Save failed: " followed by the exception text.
            button.Click += (sender, e) =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    status.Text = text + " failed: " + ex.Message;
                }
            };
            Controls.Add(button);
        }

        private static resourceProfiles readProfiles()
        {
            // A null result from the deserializer becomes an empty list, so callers can loop and
            // search without a null check.
            return XMLFileSerializer.DeserializeFromXML<resourceProfiles>(resourceProfiles.resourceProfileDataFile) ?? new resourceProfiles();
        }

        private void testConnection()
        {
            // The URL and user are trimmed but the password is sent as typed; a null ServerInfo
            // means the test failed.
            ServerInfo info = new SOLRITRARestClient().testSOLRITRAConnection(urlBox.Text.Trim(), userBox.Text.Trim(), passwordBox.Text);
            status.Text = info != null ? "Connected to SOLRITRA " + info.applicationVersion : "The connection test failed.";
        }

        private void saveSettings()
        {
            INIFile ini = new INIFile(INIFile.configFile);
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL, urlBox.Text.Trim());
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_USER, userBox.Text.Trim());
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_PASSWORD, Encryption.Encrypt(passwordBox.Text));
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_TROLLER_ID, trollerBox.Text.Trim());
            SOLRITRARestClient client = new SOLRITRARestClient();
            // The four settings are written before the server call, so they stay saved even if the
            // troller is not recorded; saveTroller runs only when Initialize returns true.
            TrollerDto troller = client.Initialize() ? client.saveTroller() : null;
            status.Text = troller != null ? "Saved; troller " + troller.name + " is recorded on the server." : "Saved, but the server did not record the troller.";
        }

        private void registerPlugin()
        {
            SOLRITRASchedulingPlugin plugin = new SOLRITRASchedulingPlugin();
            // Register is tried only after initialize succeeds, and releasePlugin runs on either
            // outcome as long as neither call throws.
            if (plugin.initialize(pluginBox.Text.Trim()) && plugin.register())
            {
                status.Text = "Registered " + plugin.DisplayName + " " + plugin.Version;
            }
            else
            {
                status.Text = "Unable to register the plugin " + pluginBox.Text;
            }
            plugin.releasePlugin();
        }

        private void pickAll(object sender, DataGridViewCheckBoxHeaderCellEventArgs e)
        {
            // Commits any cell still being edited before the loop overwrites the pick column.
            profileGrid.EndEdit();
            foreach (DataGridViewRow row in profileGrid.Rows)
            {
                if (!row.IsNewRow)
                {
                    row.Cells[e.ColumnIndex].Value = e.Checked;
                }
            }
        }

        /// <summary>
        /// Sends the picked rows to the server, which gives them ids, and writes them to the
        /// profile file with what the troller kept of them. Rows published before and now unpicked
        /// are deleted on the server.
        /// </summary>
        private void publishProfiles()
        {
            // Commits a check box toggled just before the click, so Cells[0].Value below holds its
            // new state.
            profileGrid.EndEdit();
            resourceProfiles published = readProfiles();
            resourceProfiles picked = new resourceProfiles();
            List<string> unpicked = new List<string>();
            foreach (DataGridViewRow row in profileGrid.Rows)
            {
                // Convert.ToString gives an empty string for an empty cell, so the new row and
                // rows without an external id are skipped next.
                string externalId = Convert.ToString(row.Cells[1].Value).Trim();
                if (row.IsNewRow || externalId == "")
                {
                    continue;
                }
                // Only a boxed true counts as picked; false and an unset null cell both fall
                // through.
                if (true.Equals(row.Cells[0].Value))
                {
                    picked.Add(new resourceProfile { externalId = externalId, friendlyName = Convert.ToString(row.Cells[2].Value).Trim() });
                }
                else if (published.findProfileByExternalId(externalId) != null)
                {
                    unpicked.Add(externalId);
                }
            }

            SOLRITRARestClient client = new SOLRITRARestClient();
            client.Initialize();
            // With nothing picked, no save is sent; otherwise any status but 201 Created stops
            // here, before the profile file is touched.
            if (picked.Count > 0 && client.saveResourceProfiles(ref picked) != HttpStatusCode.Created)
            {
                status.Text = "The server did not save the resource profiles.";
                return;
            }
            foreach (resourceProfile profile in picked)
            {
                // Matching by external id carries over the mapped flag, last troll time and
                // location settings, so republishing a room does not reset them; the settings list
                // is shared, not copied.
                resourceProfile known = published.findProfileByExternalId(profile.externalId);
                if (known != null)
                {
                    profile.mapped = known.mapped;
                    profile.lastTroll = known.lastTroll;
                    profile.locationSettings = known.locationSettings;
                }
            }
            // The file now holds only the picked profiles, so unpicked ones leave it even when the
            // server delete below fails.
            XMLFileSerializer.SerializeToXML(picked, resourceProfiles.resourceProfileDataFile);
            // Example: the file holds A and B, and the grid has A picked, B unpicked and a new C
            // picked. A and C are saved and the file gets both, with A's local state. "B" is sent
            // for deletion and the status reads "Published 2 resource profile(s), deleted 1."
            if (unpicked.Count > 0 && !client.deleteResourceProfiles(string.Join(",", unpicked)))
            {
                status.Text = "Published " + picked.Count + " resource profile(s); the server did not delete " + string.Join(",", unpicked) + ".";
                return;
            }
            status.Text = "Published " + picked.Count + " resource profile(s), deleted " + unpicked.Count + ".";
        }
    }
}
