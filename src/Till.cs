/*
 * Runs the main window of a single-till point-of-sale app as a fixed frame around one content
 * panel. The frame is a top bar, a sidebar and a content panel; each screen method clears the
 * panel and rebuilds its own controls there. Most screens finish with Heading, which adds the
 * title bar and highlights the matching sidebar button. The owner and signedIn flags decide which
 * buttons are built and which owner-only screens return early. Sign-in and setup set them; Gate
 * and the activation path of the licence screen reset them. Data goes through the Shop object's
 * queries and methods, and licence orders go through RetailLicense portal calls. The startup order
 * is Load, Splash, Gate, sign-in, then MenuBar and Sell.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Privovik.Pos {
 /// <summary>
 /// Top-level window; it owns the header, sidebar and content panel for the whole session and swaps
 /// screens inside the content panel.
 /// </summary>
 internal sealed class Till : Form {
  /// <summary>
  /// Shop data and settings behind every screen; the constructor takes it and it never changes
  /// afterwards.
  /// </summary>
  readonly Shop shop;
  /// <summary>
  /// The one content area that every screen fills. Clear disposes its children and restores this
  /// 22-pixel padding after screens that change it.
  /// </summary>
  readonly PaperPanel page = new PaperPanel { Dock = DockStyle.Fill, Padding = new Padding(22) };
  readonly FlowLayoutPanel nav = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true,
    Padding = new Padding(12, 3, 0, 3), BackColor = Brand.Teal };
  /// <summary>
  /// Right-docked identity label in the top bar. It shows the signed-out title or the shop name and
  /// role, and sizeIdentity sets its width.
  /// </summary>
  readonly Label header = new Label { Dock = DockStyle.Right, AutoEllipsis = true,
    TextAlign = System.Drawing.ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 20, 0),
    ForeColor = Brand.Navy };
  /// <summary>
  /// Merchant logo beside the header. RefreshShopMark shows it only while an image is loaded, and
  /// sizeIdentity reserves its width only then.
  /// </summary>
  readonly PictureBox shopMark = new PictureBox { Dock = DockStyle.Right, Width = 145,
    Padding = new Padding(12, 2, 2, 2), SizeMode = PictureBoxSizeMode.Zoom, AccessibleName = "Shop logo" };
  /// <summary>
  /// Session role. Sign-in and setup set both flags to true together. Gate and the activation path
  /// clear them. Owner-only screens check both before building anything.
  /// </summary>
  bool owner, signedIn;
  /// <summary>
  /// The user's own collapse choice. ArrangeSidebar also collapses the sidebar on narrow windows,
  /// whatever this flag holds.
  /// </summary>
  bool sidebarCollapsed;
  /// <summary>
  /// Caption of the sidebar button drawn as selected. Each button's Paint handler compares its Tag
  /// with this value, and Active updates it.
  /// </summary>
  string activeDestination = "Sell";
  /// <summary>
  /// Builds the window chrome, sizing hooks, update timer and tray icon. It shows no screen itself;
  /// the Load handler starts with Splash.
  /// </summary>
  internal Till(Shop s) {
   shop = s;
   Text = "AldaRo";
   Icon = new System.Drawing.Icon(System.IO.Path.Combine(Brand.Assets, "privovik.ico"));
   Font = Brand.Type(10);
   ForeColor = Brand.Ink;
   BackColor = Brand.Ice;
   MinimumSize = new System.Drawing.Size(Brand.S(820), Brand.S(580));
   Size = new System.Drawing.Size(Brand.S(1180), Brand.S(760));
   StartPosition = FormStartPosition.CenterScreen;
   var top = new Panel {
    Dock = DockStyle.Top, Height = Brand.S(70), BackColor = System.Drawing.Color.White,
    Padding = new Padding(Brand.S(16), Brand.S(8), Brand.S(12), Brand.S(8))
   };
   // Brand mark docked to the left edge of the top bar; its width is subtracted when the header
   // width is computed.
   var mark = Brand.Mark(Brand.Logo, Brand.S(172), Brand.S(50));
   mark.Dock = DockStyle.Left;
   // The add order decides which docked control claims its edge first, so reordering these three
   // moves the logo, header and brand mark relative to one another.
   top.Controls.Add(shopMark); top.Controls.Add(header); top.Controls.Add(mark);
    // Recomputes the header width from its text, padding and a gap. On the signed-out title the
    // gap is wider, which leaves room for the contact icon that the Paint handler below draws left
    // of the text.
    Action sizeIdentity = delegate {
     // A dock-right label must have an explicit width to sit beside the shop mark.
     int measured = TextRenderer.MeasureText(header.Text, header.Font).Width
       + header.Padding.Horizontal
       + (header.Text == "Mwanzo" ? Brand.S(38) : Brand.S(16));
     // Space left in the top bar after its padding, the brand mark and, only when a logo image is
     // loaded, the logo. Math.Max keeps the width at least 1 on very narrow windows, so the label
     // never gets zero or negative width.
     int available = top.ClientSize.Width - top.Padding.Horizontal - mark.Width
       - (shopMark.Image == null ? 0 : shopMark.Width);
     header.Width = Math.Min(measured, Math.Max(1, available));
    };
    // Every input to the measurement has a hook here: bar size, text, font and logo visibility.
    // Without one of them the label keeps a stale width.
    top.SizeChanged += delegate { sizeIdentity(); };
    header.TextChanged += delegate { sizeIdentity(); };
    header.FontChanged += delegate { sizeIdentity(); };
    shopMark.VisibleChanged += delegate { sizeIdentity(); };
    // Loads the stored logo before the first layout. Changing the logo's visibility fires
    // VisibleChanged, so the header width is computed again.
    RefreshShopMark();
   // Draws the contact icon only on the signed-out title. Its X is the label width, minus the
   // right padding, minus the text width, minus S(32), which puts it just left of the
   // right-aligned text.
   header.Paint += delegate(object sender, PaintEventArgs e) {
    if (header.Text != "Mwanzo") return;
    int iconX = header.Width - header.Padding.Right
      - TextRenderer.MeasureText(header.Text, header.Font).Width
      - Brand.S(32);
    LoginView.Icon(e.Graphics, "contact", Brand.Navy, iconX,
      (header.Height - Brand.S(22)) / 2, Brand.S(22));
   };
   // Replaces the teal set in the field initializer, so the sidebar is navy.
   nav.BackColor = Brand.Navy;
    // Re-runs ArrangeSidebar on every resize, so the sidebar collapses automatically once the
    // client width drops below the S(960) threshold.
    this.SizeChanged += delegate { ArrangeSidebar(); };
    ArrangeSidebar();
    // Docked controls are laid out from the last added to the first. The top bar docks first, then
    // the one-pixel divider, then the left sidebar, and the page, added first, fills whatever
    // space remains.
    Controls.Add(page); Controls.Add(nav);
    Controls.Add(new Panel { Height = 1, Dock = DockStyle.Top, BackColor = Brand.Line });
    Controls.Add(top);
    // Hidden tray icon that is handed to the update checker.
    var tray = new NotifyIcon { Icon = Icon, Text = "AldaRo", Visible = false };
    // 1,800,000 ms, so the background update check runs every 30 minutes.
    var bgTimer = new Timer { Interval = 1800000 };
    // The tick passes shop.IsDemo, but the timer is only started for non-demo shops, so in
    // practice the flag is false here.
    bgTimer.Tick += (_, __) => AutoUpdater.CheckInBackground(this, tray, shop.IsDemo);
    // The splash screen always appears first. Only non-demo shops start the periodic timer, and
    // they also run one update check at once instead of waiting the first 30 minutes.
    Load += delegate {
     Splash();
     if (!shop.IsDemo) {
      bgTimer.Start();
      AutoUpdater.CheckInBackground(this, tray, false);
     }
    };
    // Releases the update timer, the tray icon and the logo bitmap that the window owns.
    Disposed += delegate {
     bgTimer.Dispose();
     tray.Dispose();
     if (shopMark.Image != null) shopMark.Image.Dispose();
    };
  }

  /// <summary>
  /// Disposing a control removes it from its parent, so the loop ends when the collection is empty.
  /// The disposal also fires Disposed handlers, which is how the trading-status timer and the
  /// licence polling timer stop when a screen is replaced.
  /// </summary>
  static void Empty(Control c) { while (c.Controls.Count > 0) c.Controls[0].Dispose(); }

  /// <summary>
  /// Resets the state that screens leave behind. Clearing AcceptButton stops Enter from firing a
  /// button on a disposed screen. The padding is restored because Splash, Gate and Sell change it.
  /// </summary>
  void Clear() {
   Empty(page);
   AcceptButton = null;
   page.Padding = new Padding(22);
  }

  /// <summary>
  /// Auto-sized transparent label in the navy default colour, so it takes the colour of the surface
  /// it sits on.
  /// </summary>
  static Label Label(string t, float size = 10, bool bold = false) {
   return new Label { Text = t, AutoSize = true, Font = Brand.Type(size, bold),
     ForeColor = Brand.Navy, BackColor = System.Drawing.Color.Transparent,
     Margin = new Padding(4, 5, 8, 5) };
  }

  /// <summary>
  /// Top-docked, wrapping, auto-sized strip used for action and filter rows.
  /// </summary>
  static FlowLayoutPanel Bar() {
   return new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true,
     BackColor = System.Drawing.Color.Transparent, Padding = new Padding(0, 4, 0, 4) };
  }

  /// <summary>
  /// Secret fields mask input and are capped at 8 characters, matching the 4–8 digit PIN prompts;
  /// other fields are capped at 100 characters.
  /// </summary>
  static TextBox Field(bool secret = false) {
   return new TextBox { Width = 270, UseSystemPasswordChar = secret,
     MaxLength = secret ? 8 : 100, Margin = new Padding(4, 2, 4, 8) };
  }

  /// <summary>
  /// Read-only drop-down with the first item preselected. At least one item is needed, because
  /// setting SelectedIndex to 0 on an empty ComboBox throws ArgumentOutOfRangeException.
  /// </summary>
  static ComboBox Options(params string[] items) {
   var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 145,
     Margin = new Padding(4, 8, 4, 4) };
   box.Items.AddRange(items); box.SelectedIndex = 0;
   return box;
  }

  /// <summary>
  /// White auto-sized column that stacks form controls top to bottom without wrapping.
  /// </summary>
  static FlowLayoutPanel Column() {
   return new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false,
     AutoSize = true, Padding = new Padding(20), BackColor = System.Drawing.Color.White };
  }

  /// <summary>
  /// Centres a box with a single full-size table cell. AnchorStyles.None puts the box in the middle
  /// of the cell, and AutoScroll lets a box larger than the page scroll rather than clip.
  /// </summary>
  static void PlaceCenter(Control parent, Control box) {
   var center = new TableLayoutPanel { Dock = DockStyle.Fill, BackColor = System.Drawing.Color.Transparent,
     ColumnCount = 1, RowCount = 1, AutoScroll = true };
   center.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
   center.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
   box.Anchor = AnchorStyles.None;
   center.Controls.Add(box);
   parent.Controls.Add(center);
  }


  /// <summary>
  /// Turns a stored base64 logo back into an image. An empty setting gives null, meaning there is
  /// no logo, and malformed base64 throws FormatException.
  /// </summary>
  internal static System.Drawing.Image MerchantMark(string encoded) {
   if (encoded == "") return null;
   // GDI+ needs the source stream alive for an image read from it, so the image is copied into a
   // new Bitmap before the stream and the decoded image are disposed.
   using (var bytes = new System.IO.MemoryStream(Convert.FromBase64String(encoded)))
    using (var image = System.Drawing.Image.FromStream(bytes))
     return new System.Drawing.Bitmap(image);
  }

  /// <summary>
  /// The new image is assigned before the old one is disposed, so the PictureBox never holds a
  /// disposed image.
  /// </summary>
  void RefreshShopMark() {
   var previous = shopMark.Image;
   shopMark.Image = MerchantMark(shop.Setting("merchant_logo"));
   shopMark.Visible = shopMark.Image != null;
   if (previous != null) previous.Dispose();
  }


  /// <summary>
  /// Welcome screen with the sidebar hidden. Continue leads to Gate, and making it the AcceptButton
  /// lets Enter continue.
  /// </summary>
  internal void Splash() {
   nav.Visible = false;
   header.Text = "Mwanzo";
   Clear();
   // The welcome view fills the page edge to edge; the next Clear brings the padding back.
   page.Padding = Padding.Empty;
   var welcome = new WelcomeView(delegate { Gate(); });
   page.Controls.Add(welcome);
   AcceptButton = welcome.Continue;
  }

  /// <summary>
  /// Entry point for every sign-in. It clears the session, then picks one of three paths. A
  /// non-demo shop without an active licence gets the activation screen. A configured shop gets the
  /// PIN sign-in view. An unconfigured shop gets the first-run setup form.
  /// </summary>
  internal void Gate() {
   signedIn = false; owner = false; nav.Visible = false;
   header.Text = "Mwanzo"; Clear();
   if (!shop.IsDemo && !RetailLicense.Active()) { Activation(); return; }
   if (shop.Configured) {
    page.Padding = Padding.Empty;
    // On success it records the role and builds the sidebar first. Sell then calls Heading, which
    // highlights the new Sell button. The licence reminder comes last, over the checkout.
    var login = new LoginView(shop, delegate(bool isOwner) {
       this.owner = isOwner; this.signedIn = true; MenuBar(); Sell();
       RemindLicenceIfDue();
      });
    page.Controls.Add(login);
    // Enter triggers Unlock, and focus goes to the PIN box, so a cashier can type the PIN and
    // press Enter.
    AcceptButton = login.Unlock; login.FocusPin(); return;
   }
   // First-run setup form: shop name plus separate owner and cashier PINs.
   var column = Column();
   column.Controls.Add(Brand.Mark(Brand.Logo, 260, 70));
   column.Controls.Add(Label("Set up your shop", 18, true));
   var name = Field(); var pin = Field(true); var second = Field(true);
   column.Controls.Add(Label("Shop name")); column.Controls.Add(name);
   column.Controls.Add(Label("Owner PIN · 4–8 digits")); column.Controls.Add(pin);
   column.Controls.Add(Label("Cashier PIN · 4–8 digits")); column.Controls.Add(second);
   // Setup writes the shop. The creator is then signed in as owner and sent to Stock, because the
   // new shop has no items to sell yet.
   var create = Brand.Button("Create shop", delegate {
     shop.Setup(name.Text, pin.Text, second.Text);
     owner = true; signedIn = true; MenuBar(); Inventory(); }, true);
   column.Controls.Add(create);
   // Restore is reachable here because Restore only refuses when the shop is configured and no
   // owner is signed in.
   column.Controls.Add(Brand.Button("Restore existing shop", delegate { Restore(); }));
   PlaceCenter(page, column);
   AcceptButton = create;
   name.Focus();
  }
  /// <summary>
  /// Rebuilds the sidebar for the current role. Every role gets Sell, Stock, Receipts, Shift, Help
  /// and Lock, and Shop settings is added only for the owner. Lock goes back to Gate, which signs
  /// the user out.
  /// </summary>
  void MenuBar() {
   Empty(nav); nav.Visible = true;
   header.Font = Brand.Type(11, true);
   header.ForeColor = Brand.Ink;
   // Changing the text fires TextChanged, so sizeIdentity resizes the header to the new shop name
   // and role.
   header.Text = shop.Name + "     |     Mwanzo (" + (owner ? "Owner" : "Cashier") + ")";
   // The "__toggle" Tag lets ArrangeSidebar tell this button apart from the destinations, whose
   // Tag holds their caption.
   var menuToggle = new Button {
     Text = "☰   Menu", Tag = "__toggle", AutoSize = false, Width = Brand.S(186), Height = Brand.S(38),
     FlatStyle = FlatStyle.Flat,
     BackColor = System.Drawing.Color.FromArgb(15, 40, 84), ForeColor = System.Drawing.Color.FromArgb(203, 213, 225),
     Font = Brand.SemiBold(9.5f), TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
     Padding = new Padding(Brand.S(12), 0, 0, 0), Margin = new Padding(0, 0, 0, Brand.S(10)),
     Cursor = Cursors.Hand, UseVisualStyleBackColor = false
   };
   menuToggle.FlatAppearance.BorderSize = 0;
   menuToggle.FlatAppearance.MouseOverBackColor = Brand.SidebarHover;
   menuToggle.Click += delegate { ToggleSidebar(); };
   nav.Controls.Add(menuToggle);
   Destination("Sell", "sales", delegate { Sell(); });
   Destination("Stock", "stock", delegate { Inventory(); });
   Destination("Receipts", "receipt", delegate { Receipts(); });
   Destination("Shift", "reports", delegate { Shifts(); });
   if (owner) Destination("Shop settings", "gear", delegate { Settings(); });
   Destination("Help", "help", delegate { OpenHelp(); });
   Destination("Lock", "lock", delegate { Gate(); });
   // Sizes the new buttons for the current collapsed or expanded state.
   ArrangeSidebar();
  }

  /// <summary>
  /// Read-only grid with full-row single selection. Each column gets the caption as both its name
  /// and its header, so later code can read cells by caption, as in row.Cells["Item"].
  /// </summary>
  DataGridView Grid(params string[] columns) {
   var grid = new DataGridView {
     Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false,
     AllowUserToDeleteRows = false, AllowUserToResizeRows = false, MultiSelect = false,
     RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
     AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
     BackgroundColor = System.Drawing.Color.White, BorderStyle = BorderStyle.None,
     GridColor = Brand.Line, EnableHeadersVisualStyles = false,
     ColumnHeadersHeight = Brand.S(40), RowTemplate = { Height = Brand.S(40) }
    };
   grid.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
   grid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
   grid.DefaultCellStyle.Font = Brand.Type(9.5f);
   grid.DefaultCellStyle.ForeColor = Brand.Ink;
   grid.DefaultCellStyle.Padding = new Padding(6, 0, 6, 0);
   grid.AlternatingRowsDefaultCellStyle.BackColor = Brand.Surface;
   grid.ColumnHeadersDefaultCellStyle.Font = Brand.SemiBold(9);
   grid.ColumnHeadersDefaultCellStyle.BackColor = Brand.Surface;
   grid.ColumnHeadersDefaultCellStyle.ForeColor = Brand.Muted;
   grid.ColumnHeadersDefaultCellStyle.Padding = new Padding(6, 0, 6, 0);
   grid.DefaultCellStyle.SelectionBackColor = Brand.BlueSoft;
   grid.DefaultCellStyle.SelectionForeColor = Brand.Navy;
   foreach (string column in columns) grid.Columns.Add(column, column);
   return grid;
  }

  /// <summary>
  /// Returns the id stored in the selected row's Tag; every filler sets the Tag to the record id.
  /// With no selection it throws InvalidOperationException instead of returning a default id.
  /// </summary>
  static long Selected(DataGridView grid) {
   if (grid.SelectedRows.Count == 0) throw new InvalidOperationException("Select a row first.");
   return Convert.ToInt64(grid.SelectedRows[0].Tag);
  }

  /// <summary>
  /// Maps a screen title to its sidebar caption: Checkout to Sell, Shift reconciliation to Shift,
  /// Sales summary to Receipts, and any other title to itself. The result is highlighted and picks
  /// the icon.
  /// </summary>
  void Heading(string title) {
   string destination = title == "Checkout" ? "Sell"
     : title == "Shift reconciliation" ? "Shift"
     : title == "Sales summary" ? "Receipts"
     : title;
   Active(destination);
   var heading = new Panel {
     Dock = DockStyle.Top, Height = Brand.S(72), BackColor = System.Drawing.Color.Transparent,
     Padding = new Padding(0, 0, 0, Brand.S(8))
   };
   var titleLabel = Label(title, 16f, true);
   titleLabel.ForeColor = Brand.Ink;
   titleLabel.Location = new System.Drawing.Point(Brand.S(54), Brand.S(4));
   heading.Controls.Add(titleLabel);
   // The last branch is the fallback, so Sales summary and any title not listed get the sales
   // description.
   string detail = title == "Help" ? "Quick starts, support contacts and release history."
     : title == "Checkout" ? "Find items, review the basket and take payment."
     : title == "Stock" ? "Manage items, selling prices and deliveries."
     : title == "Receipts" ? "Find, open and print a receipt."
     : title == "Shift reconciliation" ? "Review payments and reconcile the till."
     : title == "Shop settings" ? "Manage your shop details, access PINs and backups."
     : "Review sales and download a copy.";
   var detailLabel = Label(detail, 9f);
   detailLabel.ForeColor = Brand.Muted;
   detailLabel.Location = new System.Drawing.Point(Brand.S(54), Brand.S(38));
   heading.Controls.Add(detailLabel);
   heading.Paint += delegate(object sender, PaintEventArgs e) {
     var graphics = e.Graphics;
     graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
     // Any destination not listed, which in practice is Shop settings, gets the gear icon.
     string iconName = destination == "Help" ? "help"
       : destination == "Sell" ? "sales"
       : destination == "Stock" ? "stock"
       : destination == "Shift" ? "reports"
       : destination == "Receipts" ? "receipt"
       : "gear";
     using (var iconTile = Brand.RoundedRect(
       new System.Drawing.Rectangle(2, Brand.S(8), Brand.S(42), Brand.S(42)),
       Brand.S(12)))
     using (var background = new System.Drawing.SolidBrush(Brand.BlueSoft))
      graphics.FillPath(background, iconTile);
     LoginView.Icon(graphics, iconName, Brand.Blue, Brand.S(12), Brand.S(18), Brand.S(20));
   };
   // Heading is added after the screen's content. Top-docked controls added later are laid out
   // first, so the heading sits above everything else.
   page.Controls.Add(heading);
  }

  /// <summary>
  /// The grid goes in before the top-docked action bar, so the bar is laid out above it and the
  /// grid fills the rest of the card. Heading is added last, above the card.
  /// </summary>
  void ListWorkspace(DataGridView grid, FlowLayoutPanel actions, string title) {
   var workspace = new WorkspaceCard();
   workspace.Controls.Add(grid);
   workspace.Controls.Add(actions);
   page.Controls.Add(workspace);
   Heading(title);
  }

  /// <summary>
  /// Modal one-line prompt pre-filled with seed. It returns the text, which may be empty, when
  /// Confirm or Enter closes it, and null when the dialog is closed any other way.
  /// </summary>
  string Ask(string title, string caption, string seed) {
   using (var dialog = new Form { Text = title, Icon = Icon, Font = Font,
     ForeColor = Brand.Navy, BackColor = System.Drawing.Color.White, ClientSize = new System.Drawing.Size(380, 155),
     StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog,
     MaximizeBox = false, MinimizeBox = false }) {
    var panel = Column(); panel.Dock = DockStyle.Fill; panel.Controls.Add(Label(caption, 10));
    var input = Field(); input.Text = seed; panel.Controls.Add(input);
    var ok = Brand.Button("Confirm", delegate { dialog.DialogResult = DialogResult.OK; }, true);
    panel.Controls.Add(ok); dialog.Controls.Add(panel); dialog.AcceptButton = ok;
    // Selects the seed on show so typing replaces it.
    dialog.Shown += delegate { input.SelectAll(); input.Focus(); };
    return dialog.ShowDialog(this) == DialogResult.OK ? input.Text : null;
   }
  }

  /// <summary>
  /// Reloads the product grid, keeping rows whose name or any barcode contains the trimmed filter,
  /// ignoring case. A null filter counts as empty, and SQLite's instr with an empty needle returns
  /// 1, so every product matches. For example, " sug " matches "Sugar 1kg".
  /// </summary>
  void StockRows(DataGridView grid, string filter) {
   grid.Rows.Clear();
   string needle = (filter ?? "").Trim();
   // LEFT JOIN keeps products that have no barcode, and coalesce stops a missing barcode from
   // turning the whole condition NULL.
   var products = shop.Db.Run("SELECT p.id,p.name,p.kind,p.price,p.stock FROM product p LEFT JOIN barcode b ON b.product_id=p.id WHERE instr(lower(p.name),lower(?))>0 OR instr(lower(coalesce(b.code,'')),lower(?))>0 ORDER BY p.name",
     needle, needle);
   DataGridViewRow[] rows = new DataGridViewRow[products.Count];
   for (int i = 0; i < products.Count; i++) {
    var product = products[i];
    var row = (DataGridViewRow)grid.RowTemplate.Clone();
    // Services show a dash instead of an on-hand figure, because they have no physical quantity.
    row.CreateCells(grid, product[1], product[2], Shop.Money(product[3]), product[2] == "Service" ? "—" : product[4]);
    row.Tag = long.Parse(product[0]); rows[i] = row;
   }
   // Rows are built first and added in one AddRange call, which is skipped when nothing matched.
   if (rows.Length > 0) grid.Rows.AddRange(rows);
  }

  void Inventory() { Inventory(""); }
  /// <summary>
  /// Stock screen. A non-empty notice appears as a bold status line, which is how other screens
  /// report the result of an action after returning here.
  /// </summary>
  void Inventory(string notice) {
   Clear();
   var grid = Grid("Item", "Type", "KSh", "On hand");
   page.Controls.Add(grid);
   var actions = Bar();
   var status = Label(notice, 11, true); status.Visible = notice != "";
   var filter = Field();
   actions.Controls.Add(Label("Find item", 9.5f, true));
   actions.Controls.Add(Brand.InputShell(filter, 230));
   filter.TextChanged += delegate { StockRows(grid, filter.Text); };
   // Only the owner gets buttons that change items, prices, costs or barcodes; a cashier sees a
   // read-only list with the search box.
   if (owner) {
    actions.Controls.Add(Brand.Button("New item", delegate { NewItem(); }, true));
    actions.Controls.Add(Brand.Button("Receive stock",
      delegate { long preferred = grid.SelectedRows.Count == 0 ? 0 : Selected(grid); ReceiveStock(preferred); }));
    actions.Controls.Add(Brand.Button("Change price", delegate {
      long id = Selected(grid);
      var row = grid.SelectedRows[0];
      string name = Convert.ToString(row.Cells["Item"].Value);
      string current = Convert.ToString(row.Cells["KSh"].Value);
      // The seed is the displayed price with the thousands separators removed, so "1,250.00" is
      // offered as "1250.00" for Shop.Amount to parse.
      string raw = Ask("Change price · " + name, "Selling price per unit (KSh)",
        current.Replace(",", ""));
      if (raw == null) return;
      long price = Shop.Amount(raw);
      // Zero and negative prices are refused before anything is written.
      if (price <= 0) throw new InvalidOperationException("Enter a positive selling price.");
      shop.Db.Run("UPDATE product SET price=? WHERE id=?", price, id);
      string newPriceText = Shop.Money(price);
      // Updates the visible cell in place instead of reloading, so the filter and selection stay
      // as they are.
      row.Cells["KSh"].Value = newPriceText;
      status.Text = name + " · Selling price saved at KSh " + newPriceText;
      status.Visible = true;
    }));
    actions.Controls.Add(Brand.Button("Set cost price", delegate {
      long id = Selected(grid);
      string name = Convert.ToString(grid.SelectedRows[0].Cells["Item"].Value);
      // Reads the cost from the database because the grid does not show it. A missing cost reads
      // as 0.
      long current = long.Parse(shop.Db.One("SELECT coalesce(cost,0) FROM product WHERE id=?", id));
      string raw = Ask("Buying / cost price · " + name,
        "Buying price per unit (KSh · 0 to clear)",
        current > 0 ? Shop.Money(current).Replace(",", "") : "");
      if (raw == null) return;
      // A blank answer stores 0; the prompt text describes 0 as the way to clear the cost.
      long cost = raw.Trim() == "" ? 0 : Shop.Amount(raw);
      shop.Db.Run("UPDATE product SET cost=? WHERE id=?", cost, id);
      status.Text = name + " · Buying cost saved at KSh " + Shop.Money(cost);
      status.Visible = true;
    }));
    actions.Controls.Add(Brand.Button("Set barcode", delegate {
      long id = Selected(grid);
      string name = Convert.ToString(grid.SelectedRows[0].Cells["Item"].Value);
      string previous = shop.Db.One("SELECT code FROM barcode WHERE product_id=?", id);
      string raw = Ask("Barcode · " + name, "Scan or type barcode (leave blank to clear)", previous);
      if (raw == null) return;
      // Shop.SaveBarcode gets the raw text, blank or not; the prompt describes a blank entry as
      // clearing the barcode.
      shop.SaveBarcode(id, raw);
      status.Text = name + " · Barcode updated";
      status.Visible = true;
    }));
   }
   actions.Controls.Add(status);
   ListWorkspace(grid, actions, "Stock");
   // Rows are filled after the workspace and heading exist, starting with an unfiltered list.
   StockRows(grid, "");
  }

  /// <summary>
  /// Delivery form for physical items, limited to a signed-in owner. Services are left out because
  /// they hold no stock.
  /// </summary>
  void ReceiveStock(long preferred) {
   if (!owner || !signedIn) return;
   Clear(); Active("Stock");
   var column = Column();
   column.Controls.Add(Label("Receive stock", 18, true));
   var goods = shop.Db.Run("SELECT id,name,stock FROM product WHERE kind='Goods' ORDER BY name");
   // With no goods at all it offers New item and Cancel instead of an empty drop-down, which would
   // throw in Options.
   if (goods.Count == 0) {
    column.Controls.Add(Label("Add your first physical item to receive stock."));
    column.Controls.Add(Brand.Button("New item", delegate { NewItem(); }, true));
    column.Controls.Add(Brand.Button("Cancel", delegate { Inventory(); })); PlaceCenter(page, column); return;
   }
   var item = Options(goods.Select(p => p[1]).ToArray());
   // FindIndex gives -1 when no product has the preferred id, and Math.Max turns that into 0, so
   // the first item is preselected.
   item.Width = 280; item.SelectedIndex = Math.Max(0, goods.FindIndex(p => long.Parse(p[0]) == preferred));
   // The quantity starts at 1 and cannot go below it, so a receipt never records zero or negative
   // units.
   var balance = Label(""); var qty = new NumericUpDown { Minimum = 1, Maximum = int.MaxValue, Value = 1, Width = 160 };
   // The balance comes from the list loaded when the form opened. The list and the drop-down items
   // have the same order, so SelectedIndex indexes both.
   Action update = delegate { balance.Text = "On hand: " + goods[item.SelectedIndex][2] + " units"; };
   item.SelectedIndexChanged += delegate { update(); }; update();
   column.Controls.Add(Label("Stock item")); column.Controls.Add(item); column.Controls.Add(balance);
   column.Controls.Add(Label("Quantity received")); column.Controls.Add(qty);
   var save = Brand.Button("Save receipt", delegate {
     var chosen = goods[item.SelectedIndex];
     int received = (int)qty.Value;
     // After Shop.Receive, the notice reads the stock back from the database instead of working it
     // out from the old snapshot.
     shop.Receive(long.Parse(chosen[0]), received);
     Inventory("Received " + received + " × " + chosen[1] + ". On hand: "
       + shop.Db.One("SELECT stock FROM product WHERE id=?", chosen[0]) + ".");
    }, true);
   column.Controls.Add(save); AcceptButton = save;
   column.Controls.Add(Brand.Button("Cancel", delegate { Inventory(); }));
   PlaceCenter(page, column);
  }

  /// <summary>
  /// Form for a new product. The opening units box is enabled only while the type is Goods.
  /// </summary>
  void NewItem() {
   Clear(); Active("Stock");
   var form = Column();
   form.Controls.Add(Label("New item", 18, true));
   var name = Field(); var type = Options("Goods", "Service"); var price = Field();
   var qty = Field(); qty.Text = "0"; var cost = Field(); var barcode = Field();
   form.Controls.Add(Label("Item name")); form.Controls.Add(name);
   form.Controls.Add(Label("Item type")); form.Controls.Add(type);
   form.Controls.Add(Label("Selling price · KSh")); form.Controls.Add(price);
   form.Controls.Add(Label("Opening units")); form.Controls.Add(qty);
   form.Controls.Add(Label("Buying / cost price · KSh (optional for profit)")); form.Controls.Add(cost);
   form.Controls.Add(Label("Barcode (optional)")); form.Controls.Add(barcode);
   type.SelectedIndexChanged += delegate { qty.Enabled = type.Text == "Goods"; };
   form.Controls.Add(Brand.Button("Save item", delegate {
     // The cost is parsed before the transaction starts, so a bad cost fails before anything is
     // written.
     long unitCost = cost.Text.Trim() == "" ? 0 : Shop.Amount(cost.Text);
     // One transaction, so an item whose barcode is refused is not saved either.
     shop.Db.Atomic(delegate {
     // Opening units are parsed only for Goods, where non-numeric text throws FormatException;
     // services always start at 0.
     shop.AddProduct(name.Text, type.Text, Shop.Amount(price.Text), type.Text == "Goods"
       ? int.Parse(qty.Text) : 0, unitCost);
     if (barcode.Text.Trim() != "")
      shop.SaveBarcode(long.Parse(shop.Db.One("SELECT id FROM product WHERE name=?", name.Text.Trim())), barcode.Text);
     });
     Inventory(); }, true));
   PlaceCenter(page, form); name.Focus();
  }

   /// <summary>
   /// Suspends layout while the checkout's many controls are added. The finally block resumes
   /// layout even if building throws.
   /// </summary>
   void Sell() {
     page.SuspendLayout();
     try { BuildCheckout(); }
     finally { page.ResumeLayout(true); }
   }

   /// <summary>
   /// Checkout screen. It has a stock list on the left, and on the right a basket with totals, cash
   /// entry and payment. The basket lives in the shop's draft storage, so every change goes through
   /// shop.ChangeCart and is then redrawn by refresh.
   /// </summary>
   void BuildCheckout() {
    Clear();
    page.Padding = new Padding(16);
    var layout = new TableLayoutPanel {
      Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1,
      BackColor = System.Drawing.Color.Transparent
    };
    // The stock side gets 54% of the width and the sale side 46%.
    layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 54));
    layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 46));
    var stockCard = new WorkspaceCard {
      Padding = new Padding(14), Margin = new Padding(0, 0, 8, 6)
    };
    var saleCard = new WorkspaceCard {
      Padding = new Padding(14), Margin = new Padding(8, 0, 0, 6)
    };
    var stock = Grid("Item", "Type", "KSh", "In stock");
    var cart = Grid("Basket", "Qty", "Unit KSh", "Subtotal");
    stock.Columns[0].FillWeight = 195;
    cart.Columns[0].FillWeight = 195;
    stock.Columns[2].DefaultCellStyle.Font = Brand.Type(9.5f, true);
    cart.Columns[3].DefaultCellStyle.Font = Brand.Type(9.5f, true);
    // Right-aligns the numeric columns: price and stock in the stock grid, and quantity, unit
    // price and subtotal in the basket.
    foreach (DataGridView table in new[] { stock, cart })
     for (int i = table == stock ? 2 : 1; i < table.Columns.Count; i++)
      table.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
    var find = Field(); find.AccessibleName = "Find item";
    var findBar = Bar(); findBar.Padding = new Padding(0, 0, 0, 8);
    findBar.Controls.Add(Label("Find item", 9.5f, true));
    findBar.Controls.Add(Brand.InputShell(find, 230));
    find.TextChanged += delegate { StockRows(stock, find.Text); };

    var totalPanel = new Panel {
      Dock = DockStyle.Bottom, Height = Brand.S(70), BackColor = System.Drawing.Color.White,
      Padding = new Padding(0, Brand.S(6), 0, Brand.S(6))
    };
    var totalLabel = new Label {
      Text = "TOTAL DUE", Font = Brand.SemiBold(8f),
      ForeColor = System.Drawing.Color.FromArgb(148, 163, 184),
      BackColor = Brand.Navy, AutoSize = true,
      Location = new System.Drawing.Point(Brand.S(16), Brand.S(10))
    };
    var total = new Label {
      Text = "KSh 0.00", Font = Brand.Type(17f, true),
      ForeColor = System.Drawing.Color.White, BackColor = Brand.Navy, AutoSize = true,
      Location = new System.Drawing.Point(Brand.S(14), Brand.S(28))
    };
    // Paints a rounded navy band behind the total. The labels carry the same navy background, so
    // they blend into it.
    totalPanel.Paint += delegate(object s, PaintEventArgs e) {
      e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
      using (var band = Brand.RoundedRect(new System.Drawing.Rectangle(0, 4,
        totalPanel.Width - 2, totalPanel.Height - 8), 12))
      using (var fill = new System.Drawing.SolidBrush(Brand.Navy))
      e.Graphics.FillPath(fill, band);
    };
    totalPanel.Controls.Add(totalLabel);
    totalPanel.Controls.Add(total);

    var pay = Options("Cash", "M-Pesa");
    pay.Font = Brand.SemiBold(10f); pay.Width = Brand.S(120);
    var cashBar = Bar(); cashBar.Padding = new Padding(0, 4, 0, 4);
    var given = Field(); given.AccessibleName = "Cash given";
    var change = Label("", 9.5f, true); change.ForeColor = Brand.Teal;
    cashBar.Controls.Add(Label("Cash (KSh)", 9.5f, true));
    cashBar.Controls.Add(Brand.InputShell(given, 110));
    // Amount due, shared by closures. refresh writes it; Exact cash and showChange read it.
    long due = 0;
    // Fills in the exact amount due without thousands separators and selects it, so the cashier
    // can confirm it or type over it.
    var exact = Brand.Button("Exact cash", delegate {
     given.Text = Shop.Money(due).Replace(",", ""); given.SelectAll(); given.Focus();
    });
    exact.Padding = new Padding(10, 4, 10, 4);
    cashBar.Controls.Add(exact);
    cashBar.Controls.Add(change);
    var basketTitle = Label("Basket (0)", 11.5f, true); basketTitle.ForeColor = Brand.Ink;
    // Shows change or shortfall as you type. Blank input clears the line. The difference is the
    // amount given minus due, so given 200 against due 95 shows "Change KSh 105", and given 50
    // shows "Short KSh 45" in red.
    Action showChange = delegate {
     if (given.Text.Trim() == "") { change.Text = ""; return; }
     try {
      long delta = Shop.Amount(given.Text) - due;
      change.ForeColor = delta < 0 ? Brand.Rose : Brand.Teal;
      change.Text = (delta < 0 ? "Short KSh " : "Change KSh ") + Shop.Money(Math.Abs(delta));
     } catch (InvalidOperationException) { change.ForeColor = Brand.Rose; change.Text = "Enter a valid amount"; }
    };
    given.TextChanged += delegate { showChange(); };
    // M-Pesa hides the cash row. Clearing the given amount fires TextChanged, which also clears
    // any leftover change text.
    pay.SelectedIndexChanged += delegate { cashBar.Visible = pay.Text == "Cash"; given.Clear(); };
    // Rebuilds the basket from the draft table, keeping the same product selected. It recomputes
    // units, the total and the due amount. For example, lines of 3×95 and 2×40 give 5 units and a
    // 365 total. Checked arithmetic throws OverflowException rather than wrapping.
    Action refresh = delegate {
     long selectedId = cart.SelectedRows.Count > 0 ? Selected(cart) : 0;
     cart.Rows.Clear(); long sum = 0, units = 0;
     foreach (var line in shop.Db.Run("SELECT product.id,name,qty,price FROM draft JOIN product ON product.id=draft.product_id ORDER BY name")) {
      long subtotal = checked(long.Parse(line[2]) * long.Parse(line[3]));
      int index = cart.Rows.Add(line[1], line[2], Shop.Money(line[3]), Shop.Money(subtotal));
      units += long.Parse(line[2]);
      cart.Rows[index].Tag = long.Parse(line[0]);
      sum = checked(sum + subtotal);
      if (long.Parse(line[0]) == selectedId) cart.CurrentCell = cart.Rows[index].Cells[0];
     }
     basketTitle.Text = "Basket (" + units + ")";
     total.Text = "KSh " + Shop.Money(sum); due = sum; showChange();
    };
    Action add = delegate {
     long id = Selected(stock);
     // TryGetValue leaves current at 0 when the product is not in the basket, so the first add
     // sets quantity 1.
     int current; shop.Cart().TryGetValue(id, out current);
     shop.ChangeCart(id, checked(current + 1)); refresh();
    };
    var addButton = Brand.Button("Add to sale", add, true);
    findBar.Controls.Add(addButton);
    // Enter in the search box adds the selected stock row. SuppressKeyPress stops the key from
    // reaching the text box as well.
    find.KeyDown += delegate(object sender, KeyEventArgs e) {
     if (e.KeyCode == Keys.Return) {
      e.SuppressKeyPress = true;
      if (stock.SelectedRows.Count > 0) addButton.PerformClick();
     }
    };
      // A double-click on the header row has RowIndex -1 and is ignored. Any error from add is
      // shown in a message box, because this handler has no other catch.
      stock.CellDoubleClick += delegate(object sender, DataGridViewCellEventArgs e) {
       if (e.RowIndex < 0) return;
       try { add(); }
       catch (Exception error) { MessageBox.Show(error.Message); }
      };
    var basketHeader = Bar(); basketHeader.Padding = new Padding(0, 0, 0, 8);
    basketHeader.Controls.Add(basketTitle);
    // Builds a − and a + button, each changing the selected basket line by its step of -1 or 1.
    foreach (int step in new[] { -1, 1 }) {
     var button = Brand.Button(step < 0 ? "−" : "+", delegate {
      long id = Selected(cart); shop.ChangeCart(id, checked(shop.Cart()[id] + step)); refresh();
     });
     button.Padding = new Padding(10, 4, 10, 4);
     button.AccessibleName = step < 0 ? "Decrease quantity" : "Increase quantity";
     basketHeader.Controls.Add(button);
    }
    // Sets an exact quantity; a non-numeric reply throws FormatException from int.Parse.
    var manual = Brand.Button("Quantity", delegate {
     long id = Selected(cart); var reply = Ask("Sale quantity", "Units", "1");
     if (reply != null) { shop.ChangeCart(id, int.Parse(reply)); refresh(); }
    }); manual.Padding = new Padding(10, 4, 10, 4); basketHeader.Controls.Add(manual);
    // Setting quantity 0 through ChangeCart is how a single line is taken out.
    var remove = Brand.Button("Remove", delegate { shop.ChangeCart(Selected(cart), 0); refresh(); });
    remove.Padding = new Padding(10, 4, 10, 4); basketHeader.Controls.Add(remove);
    // Asks for confirmation only when the basket has lines, so an empty basket is never prompted.
    var clear = Brand.Button("Clear basket", delegate {
     if (cart.Rows.Count > 0 && MessageBox.Show(this, "Remove all items from this sale?",
       "Clear basket", MessageBoxButtons.YesNo) == DialogResult.Yes) { shop.ClearCart(); refresh(); }
    }); clear.Padding = new Padding(10, 4, 10, 4); basketHeader.Controls.Add(clear);

    var actions = Bar(); actions.Dock = DockStyle.Bottom;
    actions.Padding = new Padding(0, 6, 0, 0);
    actions.Controls.Add(Label("Payment", 9.5f, true)); actions.Controls.Add(pay);
    // Completes the sale. For M-Pesa the cashier must confirm the payment arrived, or nothing
    // happens. Cash given is passed only for a cash sale with a non-blank amount and is null
    // otherwise.
    var complete = Brand.SuccessButton("Complete sale", delegate {
     if (pay.Text == "M-Pesa" && MessageBox.Show(this,
       "Have you confirmed receipt of this M-Pesa payment?",
       "Confirm payment", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
     long? cash = pay.Text == "Cash" && given.Text.Trim() != "" ? Shop.Amount(given.Text) : (long?)null;
     UseWaitCursor = true;
     long id;
     try {
       // Checkout gets the stored draftAttempt setting together with the basket, payment method
       // and cash. If it throws, the finally block restores the cursor and the basket is not
       // rebuilt.
       id = shop.Checkout(shop.Setting("draftAttempt"), shop.Cart(), pay.Text, cash);
     }
     finally {
       UseWaitCursor = false;
     }
     // Rebuilds the checkout before opening the receipt, so the screen behind the dialog is
     // already fresh for the next sale.
     Sell(); ShowReceipt(id);
    });
    complete.Font = Brand.SemiBold(10.5f); complete.Padding = new Padding(20, 9, 20, 9);
    actions.Controls.Add(complete);
    cashBar.Dock = DockStyle.Bottom;
    StockRows(stock, ""); refresh();
    // Inside each card the fill grid is added first. On the sale card the bottom-docked action bar
    // is added last, so it lies at the very bottom, with the cash row above it and the total band
    // above that.
    stockCard.Controls.Add(stock); stockCard.Controls.Add(findBar);
    saleCard.Controls.Add(cart); saleCard.Controls.Add(basketHeader);
    saleCard.Controls.Add(totalPanel); saleCard.Controls.Add(cashBar); saleCard.Controls.Add(actions);
    layout.Controls.Add(stockCard, 0, 0); layout.Controls.Add(saleCard, 1, 0);
    page.Controls.Add(layout);
    // With no open shift an Open shift bar appears above the checkout. After opening, the screen
    // is rebuilt and the bar goes away.
    if (shop.OpenShift == "") {
     var actionsBar = Bar();
     actionsBar.Controls.Add(Brand.Button("Open shift", delegate { Open(); Sell(); }, true));
     page.Controls.Add(actionsBar);
    }
    // The status strip and heading come after the layout, so they dock around it.
    AddTradingStatus();
    Heading("Checkout");
    find.Select();
   }

  /// <summary>
  /// Opens a shift with the float the user enters; cancelling leaves the shift closed.
  /// </summary>
  void Open() {
   string text = Ask("Open shift", "Opening cash float · KSh", "0");
   if (text != null) shop.Start(Shop.Amount(text));
  }

  /// <summary>
  /// Receipt list, newest first. References are the sale id padded to six digits, so sale 42 shows
  /// as MW-000042. The sale time is shown in the current culture's short date-and-time format.
  /// </summary>
  void Receipts() {
   Clear();
   var grid = Grid("Receipt", "Sold", "Payment", "Total KSh");
   page.Controls.Add(grid);
   foreach (var sale in shop.Db.Run("SELECT id,sold,method,total FROM sale ORDER BY id DESC")) {
    int index = grid.Rows.Add("MW-" + long.Parse(sale[0]).ToString("D6"),
      DateTimeOffset.Parse(sale[1]).ToString("g"), sale[2], Shop.Money(sale[3]));
    grid.Rows[index].Tag = long.Parse(sale[0]);
   }
   var actions = Bar();
   actions.Controls.Add(Brand.Button("Open receipt", delegate { ShowReceipt(Selected(grid)); }, true));
   actions.Controls.Add(Brand.Button("Find by reference", delegate {
    string reference = Ask("Find receipt", "Receipt number", "MW-");
    // Strips the prefix and parses the rest, so both "MW-000042" and "42" open sale 42.
    // Non-numeric input throws FormatException.
    if (reference != null) ShowReceipt(long.Parse(reference.Trim().Replace("MW-", "")));
   }));
   // The sales summary is offered only to the owner, and Summary checks the role again itself.
   if (owner)
    actions.Controls.Add(Brand.Button("Sales summary", delegate { Summary(); }));
   ListWorkspace(grid, actions, "Receipts");
  }

  /// <summary>
  /// Owner-only summary of sales by item. Daily reports the chosen day within the last 30; Weekly
  /// and Monthly cover the 7 or 30 days ending today.
  /// </summary>
  void Summary() {
   if (!signedIn || !owner)
    return;
   Clear();
   var grid = Grid("Item", "Quantity sold", "Sales (KSh)");
   grid.Columns[0].FillWeight = 170;
   var options = Bar();
   var period = Options("Daily", "Weekly", "Monthly");
   var day = new DateTimePicker {
     Format = DateTimePickerFormat.Short, Width = 124,
     AccessibleName = "Sales date",
     MinDate = DateTime.Today.AddDays(-29), MaxDate = DateTime.Today,
     Value = DateTime.Today
   };
   var dates = Label("");
   var totals = Label("", 12, true);
   var payments = Label("");
   var footer = Bar();
   footer.Controls.Add(totals);
   footer.Controls.Add(payments);
   SalesSummary report = null;
   Action refresh = delegate {
     // The period index maps to a span: 0 gives 1 day, 1 gives 7 days and 2 gives 30 days.
     int days = period.SelectedIndex == 0 ? 1 : period.SelectedIndex == 1 ? 7 : 30;
     day.Visible = days == 1;
     var today = DateTime.Today;
     // The picker range is reset on every refresh, so a summary left open past midnight still
     // allows exactly today and the 29 days before.
     day.MaxDate = today;
     day.MinDate = today.AddDays(-29);
     // Daily reports are anchored on the picked day; the longer spans are always anchored on
     // today.
     report = new SalesSummary(shop, days, days == 1 ? day.Value : today, today);
     // The date range is shown only for the longer spans, because the picker already shows the
     // single day.
     dates.Text = days == 1 ? "" : report.Start.ToString("dd MMM yyyy") + " – " + report.End.ToString("dd MMM yyyy");
     totals.Text = "Sales   KSh " + Shop.Money(report.Total);
     payments.Text = report.Receipts + " receipts     Cash   KSh " + Shop.Money(report.Cash)
       + "     M-Pesa   KSh " + Shop.Money(report.Mobile);
     grid.Rows.Clear();
     foreach (var line in report.Items)
      grid.Rows.Add(line[0], line[1], Shop.Money(line[2]));
   };
   options.Controls.Add(period);
   options.Controls.Add(day);
   options.Controls.Add(dates);
   // Saves the report last built by refresh; the file name carries its start and end dates.
   // refresh runs at the end of Summary, so report is set before the button can be clicked.
   options.Controls.Add(Brand.Button("Download CSV", delegate {
    using (var save = new SaveFileDialog {
      Filter = "CSV spreadsheet|*.csv", DefaultExt = "csv",
      FileName = "Sales-" + SalesSummary.Iso(report.Start) + "-to-" + SalesSummary.Iso(report.End) + ".csv"
    }) if (save.ShowDialog(this) == DialogResult.OK) report.Save(save.FileName);
   }, true));
   options.Controls.Add(Brand.Button("Back to receipts", delegate { Receipts(); }));
   period.SelectedIndexChanged += delegate { refresh(); };
   day.ValueChanged += delegate { refresh(); };
   var workspace = new WorkspaceCard();
   workspace.Controls.Add(grid); workspace.Controls.Add(footer); workspace.Controls.Add(options);
   page.Controls.Add(workspace);
   Heading("Sales summary");
   // The first report is built after every control is in place.
   refresh();
  }

  /// <summary>
  /// Shows one receipt in a modal window. The window is capped at 850×940 and never larger than the
  /// screen's working area, with 20 pixels of height kept free.
  /// </summary>
  void ShowReceipt(long id) {
   SaleReceipt receipt = shop.ReadReceipt(id);
   System.Drawing.Rectangle desktop = Screen.FromControl(this).WorkingArea;
   using (var dialog = new Form { Text = "Receipt " + receipt.Reference, Icon = Icon,
     Size = new System.Drawing.Size(Math.Min(850, desktop.Width), Math.Min(940, desktop.Height - 20)),
     MinimumSize = new System.Drawing.Size(365, 320), StartPosition = FormStartPosition.CenterParent,
     BackColor = System.Drawing.Color.White }) {
    var preview = new ReceiptPreview(receipt) { Dock = DockStyle.Fill };
    var actions = Bar(); actions.Dock = DockStyle.Bottom; actions.Padding = new Padding(12, 6, 12, 6);
    // Builds the print document and print dialog for each click; it prints only if the dialog
    // returns OK.
    actions.Controls.Add(Brand.Button("Print or save PDF", delegate {
      using (var document = ReceiptLayout.Document(receipt))
      using (var print = new PrintDialog { Document = document, UseEXDialog = true })
       if (print.ShowDialog(dialog) == DialogResult.OK) document.Print();
    }, true));
    actions.Controls.Add(Brand.SuccessButton("Share on WhatsApp", delegate {
     // Opens a wa.me share link through the shell. Uri.EscapeDataString percent-encodes the
     // receipt text so line breaks and symbols survive in the query.
     System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
       "https://wa.me/?text=" + Uri.EscapeDataString(receipt.PlainText()))
       { UseShellExecute = true });
    }));
    actions.Controls.Add(Brand.Button("Copy receipt", delegate {
     Clipboard.SetText(receipt.PlainText());
    }));
    actions.Controls.Add(Brand.Button("Close", delegate { dialog.Close(); }));
    dialog.Controls.Add(preview); dialog.Controls.Add(actions);
    dialog.Shown += delegate { preview.Focus(); };
    dialog.ShowDialog(this);
   }
  }

  /// <summary>
  /// Shift reconciliation list, newest first. Expected cash is totals[0] plus the cash sales in
  /// totals[1]. A shift counts as closed when totals[4] is non-empty, and only then are the counted
  /// cash and variance shown.
  /// </summary>
  void Shifts() {
   Clear();
   var grid = Grid("Shift", "Opened", "Cash sales", "M-Pesa", "Expected cash", "Counted", "Variance");
   page.Controls.Add(grid);
   foreach (var shift in shop.Db.Run("SELECT id,opened FROM shift ORDER BY id DESC")) {
    // For example, totals[0] of 500 and cash sales of 2000 give 2500 expected; if 2450 is counted,
    // the variance is -50.
    var totals = shop.Totals(shift[0]); long expected = long.Parse(totals[0]) + long.Parse(totals[1]);
    bool closed = totals[4] != "";
    grid.Rows.Add(shift[0], DateTimeOffset.Parse(shift[1]).ToString("g"), Shop.Money(totals[1]),
      Shop.Money(totals[2]), Shop.Money(expected),
      closed ? Shop.Money(totals[3]) : "Open", closed ? Shop.Money(long.Parse(totals[3]) - expected) : "—");
   }
   var actions = Bar();
   // One button only: Open shift while none is open, otherwise Close shift.
   if (shop.OpenShift == "") actions.Controls.Add(Brand.Button("Open shift", delegate { Open(); Shifts(); }, true));
   else actions.Controls.Add(Brand.Button("Close shift", delegate {
     string counted = Ask("Close shift", "Physical cash counted · KSh", "");
     // After closing, the list is rebuilt and then the automatic backup runs.
     if (counted != null) { shop.Close(Shop.Amount(counted)); Shifts(); AfterClose(); }
    }, true));
   ListWorkspace(grid, actions, "Shift reconciliation");
  }

  /// <summary>
  /// Backs up after a shift closes, but only when a backup folder has been set. The name has a
  /// yyyyMMdd-HHmmss timestamp plus six GUID hex characters, so two backups in the same second do
  /// not collide.
  /// </summary>
  void AfterClose() {
   string folder = shop.Setting("backup_folder");
   if (folder != "")
    shop.Backup(System.IO.Path.Combine(folder, "Privovik-" + DateTime.Now.ToString("yyyyMMdd-HHmmss")
      + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".privovik"));
   }

   /// <summary>
   /// Wraps a settings column in a scrolling panel. The column grows and shrinks with its content
   /// and sits at the origin, so AutoScroll sees its full height. Only controls already in the
   /// column get the scroll-into-view hook, which keeps a control visible when reached with Tab.
   /// </summary>
   static Panel SettingsViewport(FlowLayoutPanel content, string name) {
    var viewport = new Panel { Dock = DockStyle.Fill, AutoScroll = true,
      BackColor = System.Drawing.Color.White, AccessibleName = name };
    content.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    content.Location = System.Drawing.Point.Empty;
    viewport.Controls.Add(content);
    foreach (Control control in content.Controls) {
      control.Enter += delegate { viewport.ScrollControlIntoView(control); };
    }
    return viewport;
   }

   /// <summary>
   /// Puts a settings sub-form straight on the page without a card or heading.
   /// </summary>
   void ShowSettingsForm(FlowLayoutPanel content) {
    page.Controls.Add(SettingsViewport(content, "Settings options"));
   }

   /// <summary>
   /// Settings column inside a card. On resize, labels wrap and buttons stretch to the viewport
   /// width minus the scrollbar and 28 pixels, never below 110. For example, a 400-pixel viewport
   /// with a 17-pixel scrollbar gives 355.
   /// </summary>
   static WorkspaceCard SettingsCard(FlowLayoutPanel content, string name) {
    var card = new WorkspaceCard();
    var viewport = SettingsViewport(content, name);
    content.Padding = new Padding(6);
    viewport.Resize += delegate {
      int width = Math.Max(110, viewport.ClientSize.Width
        - SystemInformation.VerticalScrollBarWidth - 28);
      foreach (Control control in content.Controls) {
        // A MaximumSize height of 0 leaves the height unlimited, so an auto-sized label wraps onto
        // more lines instead of clipping.
        if (control is Label) control.MaximumSize = new System.Drawing.Size(width, 0);
        if (control is Button) {
          control.MinimumSize = new System.Drawing.Size(width, 36);
          ((Button)control).TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        }
      }
    };
    card.Controls.Add(viewport);
    return card;
   }

   void Settings() { Settings(""); }

   /// <summary>
   /// Owner-only settings page with two cards: shop profile on the left and backup and recovery on
   /// the right. A non-empty notice appears under the shop name after returning from a sub-form.
   /// </summary>
   void Settings(string notice) {
    if (!signedIn || !owner)
    return;
   Clear();
   var column = Column();
   column.Controls.Add(Label("Shop profile", 14, true));
   column.Controls.Add(Label(shop.Name));
   if (notice != "") column.Controls.Add(Label(notice, 10, true));
   // The contact details sub-form replaces the page contents. Saving or cancelling rebuilds the
   // settings page.
   column.Controls.Add(Brand.Button("Shop contact details", delegate {
    Clear();
    var form = Column();
    form.Controls.Add(Label("Shop contact details", 18, true));
    var phone = Field(false); phone.MaxLength = 40; phone.Text = shop.Setting("shop_phone");
    var location = Field(false); location.MaxLength = 120; location.Text = shop.Setting("shop_location");
    form.Controls.Add(Label("Phone number")); form.Controls.Add(phone);
    form.Controls.Add(Label("Shop location")); form.Controls.Add(location);
    form.Controls.Add(Brand.Button("Save details", delegate {
      shop.SaveShopDetails(phone.Text, location.Text);
      Settings();
    }, true));
    form.Controls.Add(Brand.Button("Cancel", delegate { Settings(); }));
    ShowSettingsForm(form);
   }));
   // The caption reflects whether a logo is currently loaded in the header.
   column.Controls.Add(Brand.Button(shopMark.Image == null ? "Add shop logo" : "Change shop logo",
     delegate { EditShopLogo(); }));
   // Removing the logo stores an empty setting. RefreshShopMark then gets null from MerchantMark
   // and hides the header logo.
   if (shop.Setting("merchant_logo") != "")
    column.Controls.Add(Brand.Button("Remove merchant logo", delegate {
      shop.Set("merchant_logo", ""); RefreshShopMark(); Settings();
    }));
   column.Controls.Add(Brand.Button("Change PINs", delegate { ChangePins(); }));
   // Demo shops have no licence to manage.
   if (!shop.IsDemo) column.Controls.Add(Brand.Button("Manage licence",
     delegate { ShowLicenceScreen(true); }));
   var controls = Column();
   controls.Controls.Add(Label("Backup and recovery", 13, true));
   controls.Controls.Add(Brand.Button("Back up shop", delegate {
    // The suggested backup name is the file-name part of the shop's SafetyPath. The message
    // appears only after Shop.Backup returns without throwing.
    using (var save = new SaveFileDialog { Filter = "Privovik backup|*.privovik",
      FileName = System.IO.Path.GetFileName(shop.SafetyPath("Privovik")) })
     if (save.ShowDialog(this) == DialogResult.OK) { shop.Backup(save.FileName); MessageBox.Show("Backup verified."); }
   }));
   // The settings page is rebuilt so the chosen folder appears as a label.
   controls.Controls.Add(Brand.Button("Set shift-close backup folder", delegate {
    using (var folder = new FolderBrowserDialog())
     if (folder.ShowDialog(this) == DialogResult.OK) { shop.Set("backup_folder", folder.SelectedPath); Settings(); }
   }));
   if (shop.Setting("backup_folder") != "")
    controls.Controls.Add(Label("Shift backups: " + shop.Setting("backup_folder")));
   controls.Controls.Add(Brand.Button("Restore backup", delegate { Restore(); }));
   var content = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2,
     RowCount = 1, BackColor = System.Drawing.Color.Transparent };
   content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
   content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
   content.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
   content.Controls.Add(SettingsCard(column, "Shop profile options"), 0, 0);
   content.Controls.Add(SettingsCard(controls, "Backup options"), 1, 0);
   page.Controls.Add(content);
   Heading("Shop settings");
  }

  /// <summary>
  /// Owner-only PIN change for either account. The current owner PIN is asked for whichever account
  /// is updated, and the new PIN must be typed twice the same before Shop.ChangePin is called.
  /// </summary>
  void ChangePins() {
   if (!signedIn || !owner) return;
   Clear();
   var column = Column();
   column.Controls.Add(Label("Change PINs", 18, true));
   var account = Options("Owner", "Cashier");
   column.Controls.Add(Label("Account to update")); column.Controls.Add(account);
   TextBox current = Field(true), replacement = Field(true), confirm = Field(true);
   column.Controls.Add(Label("Current owner PIN")); column.Controls.Add(current);
   column.Controls.Add(Label("New PIN · 4–8 digits")); column.Controls.Add(replacement);
   column.Controls.Add(Label("Confirm new PIN")); column.Controls.Add(confirm);
   var save = Brand.Button("Save PIN", delegate {
    if (replacement.Text != confirm.Text) throw new InvalidOperationException("The new PIN entries must match.");
    // Index 0 of the account list is Owner, so this flag is true for an owner PIN change.
    shop.ChangePin(current.Text, account.SelectedIndex == 0, replacement.Text);
    Settings(account.Text + " PIN updated.");
   }, true);
   column.Controls.Add(save);
   column.Controls.Add(Brand.Button("Cancel", delegate { Settings(); }));
   ShowSettingsForm(column);
   AcceptButton = save; current.Select();
  }

  /// <summary>
  /// Owner-only form for choosing a logo image, typed as a path or picked with the file dialog.
  /// </summary>
  void EditShopLogo() {
   if (!owner || !signedIn) return;
   Clear();
   var column = Column();
   column.Controls.Add(Label("Shop logo", 18, true));
   column.Controls.Add(Label("Choose a PNG or JPEG for the header and receipts."));
   // 32767 characters allows very long file paths.
   var path = Field(); path.MaxLength = 32767; path.Width = 360;
   path.AccessibleName = "Logo file";
   column.Controls.Add(path);
   column.Controls.Add(Brand.Button("Browse…", delegate {
    using (var picker = new OpenFileDialog { Filter = "Logo images|*.png;*.jpg;*.jpeg" })
     if (picker.ShowDialog(this) == DialogResult.OK) path.Text = picker.FileName;
   }));
   var save = Brand.Button("Save logo", delegate {
    SaveMerchantLogo(path.Text);
    Settings("Shop logo updated.");
   }, true);
   column.Controls.Add(save);
   column.Controls.Add(Brand.Button("Cancel", delegate { Settings(); }));
   ShowSettingsForm(column);
   AcceptButton = save;
  }

  /// <summary>
  /// Stores a logo picked from disk. It throws unless the owner is signed in, because it is
  /// internal and callable outside the owner-only screens. Image.FromFile throws if the file is
  /// missing or not a readable image.
  /// </summary>
  internal void SaveMerchantLogo(string file) {
   if (!signedIn || !owner)
    throw new InvalidOperationException("Sign in as the owner to change the shop logo.");
   using (var image = System.Drawing.Image.FromFile(file)) {
   // Brand.Fit gives the rectangle the image is scaled into within a 600×240 box, which caps the
   // size of the stored setting.
   System.Drawing.Rectangle size = Brand.Fit(image, new System.Drawing.Rectangle(0, 0, 600, 240));
   // Math.Max keeps each side at least 1 pixel, since a Bitmap with a zero side throws
   // ArgumentException.
   using (var resized = new System.Drawing.Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height)))
   using (var graphics = System.Drawing.Graphics.FromImage(resized))
   using (var bytes = new System.IO.MemoryStream()) {
    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
    graphics.DrawImage(image, 0, 0, resized.Width, resized.Height);
    // The resized image is saved as PNG and stored as base64 text in the merchant_logo setting,
    // the form MerchantMark decodes.
    resized.Save(bytes, System.Drawing.Imaging.ImageFormat.Png);
    shop.Set("merchant_logo", Convert.ToBase64String(bytes.ToArray()));
    }
   }
   // The header is refreshed only after every stream and bitmap has been disposed.
   RefreshShopMark();

   }

   /// <summary>
   /// Restores a backup file. It runs on an unconfigured shop, as offered on the setup form, or for
   /// a signed-in owner, and does nothing otherwise.
   /// </summary>
   void Restore() {
    if (shop.Configured && (!signedIn || !owner))
    return;
   using (var open = new OpenFileDialog { Filter = "Privovik backup|*.privovik" })
    if (open.ShowDialog(this) == DialogResult.OK) {
     if (MessageBox.Show(this, "Restore this snapshot? Privovik saves the current database beside your till database first.", "Restore shop", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
     shop.Restore(open.FileName);
     // The restored settings may hold a different logo, and Gate makes everyone sign in again
     // against the restored data.
     RefreshShopMark();
     Gate();
    }
  }

  /// <summary>
  /// Help tabs, built again each time they are opened; only for a signed-in user.
  /// </summary>
  void OpenHelp() {
   if (!signedIn)
    return;
   Clear();
   var tabs = new TabControl { Dock = DockStyle.Fill, AccessibleName = "Help topics" };
   AddHelpTopic(tabs, "About",
    "Privovik Biashara POS Systems",
    "Privovik Biashara is the point-of-sale product family from Meridian Works Co. It connects " +
    "work at the counter with the records a Kenyan shop owner needs at closing. A completed " +
    "sale records what was sold, how the customer paid and how much physical stock left the shop.",
    "One product, several editions",
    "Mwanzo is the starter edition. The catalogue also lists Duka Bora and Biashara Pro for " +
    "growing operations. The editions share a shop identity. The upgrade design preserves " +
    "existing stock, sales, receipts and the active shift. Privovik has tested this migration " +
    "locally. Contact the software team to confirm the target edition, device support and " +
    "rollout before upgrading.",
    "What Mwanzo offers",
    "This Windows edition serves one till with Owner and Cashier access and up to 1,000 " +
    "catalogue entries. It suits a kiosk, mini-mart or service counter that needs quick sales, " +
    "accurate quantities and a daily cash count. The till stores trading records locally and " +
    "can sell, issue receipts and show sales summaries offline.",
    "At the counter",
    "Find goods or services by name, adjust the basket and choose Cash or M-Pesa. Cash given " +
    "and change appear on the receipt. For M-Pesa the cashier checks the merchant’s payment " +
    "confirmation before completing the sale. Each receipt has a reference for lookup, " +
    "reprinting or saving as PDF through the Windows print dialog.",
    "Stock and business identity",
    "The owner creates items, receives deliveries and edits selling prices. Selling goods " +
    "reduces the recorded stock; services have no physical quantity to deduct. Existing " +
    "receipts retain their sale prices. The owner can add a phone number, location and logo in " +
    "Shop Settings. Reprinted receipts use the current logo.",
    "What you can learn from a shift",
    "Open a shift with the cash float, then count the drawer at closing. Mwanzo compares " +
    "counted cash with the opening float plus cash sales and displays the variance. M-Pesa has " +
    "a separate total. Under Receipts, the owner can see quantities and sales value by item, " +
    "payment totals and receipt count, and download the figures as CSV.",
    "Reporting limits",
    "Daily summaries cover any one of the most recent 30 days. Weekly and monthly summaries " +
    "cover the latest 7 and 30 days respectively. Older receipts remain accessible by " +
    "reference. The sales figures measure revenue. The starter edition does not calculate " +
    "profit, consolidate multiple branches or send automatic WhatsApp summaries.",
    "Access, backups and recovery",
    "Real shops choose distinct Owner and Cashier PINs. Only the owner can change credentials, " +
    "maintain prices, download sales summaries and manage backups. Use Back up shop to save a " +
    "snapshot outside the till, or choose a folder for automatic shift-close backups. Restore " +
    "backup recovers the saved shop state.",
    "Try the Baraka demo",
    "Mwanzo Demo Shop uses a separate sample shop with 40 catalogue items and 10 completed " +
    "sales. Those sales total KSh 4,225 across cash and M-Pesa. Both demo roles start with " +
    "PIN 1234. Use the two quick-start guides to practise a sale and review the shift before " +
    "working in a live shop.",
    "Version and support",
    "Mwanzo for Windows · Version " + Application.ProductVersion + "\n" +
    "Meridian Works Co. · Call or WhatsApp +254 700 000 000\nEmail support@meridian.example");
   AddHelpTopic(tabs, "Cashier quick start",
    "Sign in and open the shift",
    "Select Continue, choose Cashier, enter your PIN and select Unlock till. If the shift is closed, choose Open shift and enter the opening cash float.",
    "Find an item",
    "Under Sell, type the item name in Find item. Select the matching row and press Enter in the search field or choose Add to sale. Use + or − to adjust the selected basket item.",
    "Take payment",
    "For cash, enter the amount received under Cash given or choose Exact cash. Check the change before selecting Complete sale. For M-Pesa, check the merchant’s payment confirmation first, select M-Pesa, then complete and confirm the sale.",
    "Reopen a receipt",
    "Choose Receipts, select the sale, then Open receipt. Use Print or save PDF for a copy. Use Lock when you leave the till.",
    "Practise with Baraka",
    "Launch Mwanzo Demo Shop and sign in as Cashier with 1234. Open a shift if needed. Add one Green grams 500 g at KSh 95. Enter KSh 200, check for KSh 105 change, then complete the sale. Reopen the receipt and check all three amounts.");
   AddHelpTopic(tabs, "Owner quick start",
    "Set up your shop",
    "On first launch select Continue, enter your shop name and distinct Owner and Cashier PINs, then choose Create shop. Under Shop settings, use Shop contact details and Add shop logo to personalise receipts.",
    "Add stock and set prices",
    "Under Stock → New item, enter a name, choose Goods or Service, set the selling price and save. For goods, enter opening units. When a delivery arrives, choose Receive stock, select the item, enter the quantity delivered and choose Save receipt. To update a selling price, select the row and choose Change price.",
    "Run and reconcile a shift",
    "Under Shift → Open shift, enter the opening float. At closing, finish outstanding sales and count the physical cash. Choose Close shift, enter the counted amount, then review the variance and M-Pesa total against your records.",
    "Review sales",
    "Under Receipts → Sales summary, choose Daily, Weekly or Monthly. Daily lets you choose a day in the last 30 days. Weekly covers the latest 7 days and Monthly the latest 30. Use Download CSV for a copy.",
    "Back up the shop",
    "Choose Shop settings → Back up shop and save the file somewhere you can access if the till fails. Set shift-close backup folder for an automatic copy after closing. Restore backup opens a saved shop snapshot.");
   AddHelpTopic(tabs, "Changelog",
    "1.0.2", "Redesigned the welcome screen with Privovik artwork, contacts and edition choices.",
    "1.0.1", "The startup screen stays open until you select Continue.",
    "1.0.0", "First Windows release. Faster PIN verification and checkout rendering, with existing shop data and credentials preserved.",
    "0.1.11", "Added offline cashier and owner tutorials, About and this changelog.",
    "0.1.10", "Added the skippable Privovik startup screen with software enquiry contacts.",
    "0.1.9", "Moved the optional shop logo beside the shop name in the header.",
    "0.1.8", "Added the shop logo to the shared header and the top of receipts. Moved Privovik branding to the receipt footer.",
    "0.1.7", "Added downloadable daily, weekly and monthly sales summaries under Receipts.",
    "0.1.6", "Updated stock price editing, owner-managed PINs, screen typography and the two-column Shop Settings layout.",
    "0.1.5", "Redesigned checkout and the trading screens, with basket quantity controls, exact cash and a live sales bar.",
    "0.1.4", "Updated the Mwanzo sign-in screen with Privovik branding.");
   tabs.SelectedIndex = 0;
   var card = new WorkspaceCard();
   card.Controls.Add(tabs);
   page.Controls.Add(card);
   Heading("Help");
  }

  /// <summary>
  /// Adds one scrolling help tab. Sections come in heading and body pairs, so an odd count throws
  /// IndexOutOfRangeException when the last heading looks for its body.
  /// </summary>
  static void AddHelpTopic(TabControl tabs, string title, params string[] sections) {
   var page = new TabPage(title) {
     Padding = new Padding(18, 12, 12, 10), BackColor = System.Drawing.Color.White
   };
   var view = new Panel {
     Dock = DockStyle.Fill, AutoScroll = true,
     BackColor = System.Drawing.Color.White, TabStop = true, AccessibleName = title
   };
   var column = new FlowLayoutPanel {
     Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
     FlowDirection = FlowDirection.TopDown, WrapContents = false,
     BackColor = System.Drawing.Color.White
   };
   for (int i = 0; i < sections.Length; i += 2) {
    var heading = Label(sections[i], 13, true); heading.ForeColor = Brand.Teal;
    column.Controls.Add(heading);
    var body = Label(sections[i + 1], 11); body.Margin = new Padding(4, 0, 8, 14);
    column.Controls.Add(body);
   }
   // When the column resizes, every label is limited to its width minus 20, never below 120, so
   // long text wraps instead of running off the page.
   column.SizeChanged += delegate {
     foreach (Control control in column.Controls) {
       control.MaximumSize = new System.Drawing.Size(
         Math.Max(120, column.ClientSize.Width - 20), 0);
     }
   };
   view.Controls.Add(column);
   page.Controls.Add(view);
   tabs.TabPages.Add(page);
  }

  /// <summary>
  /// Shows any licence renewal reminder after sign-in; demo shops and a null reminder show nothing.
  /// A cashier only gets an OK box, while the owner may jump straight to the licence screen.
  /// </summary>
  void RemindLicenceIfDue() {
   if (shop.IsDemo) {
    return;
   }
   string message = RetailLicense.CheckRenewalReminder(DateTime.Today);
   if (message == null) {
    return;
   }
   if (!owner) {
    MessageBox.Show(this, message + "\n\nAsk the shop owner to renew.",
      "Licence renewal reminder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    return;
   }
   if (MessageBox.Show(this, message + "\n\nOpen the licence screen now to renew?",
     "Licence renewal reminder", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
     == DialogResult.Yes) {
    ShowLicenceScreen(true);
   }
  }

  /// <summary>
  /// Licence screen shown from Gate when no licence is active, so it runs as a signed-out screen.
  /// </summary>
  void Activation() {
   ShowLicenceScreen(false);
  }

  /// <summary>
  /// Licence and payment screen. Opened from Gate it signs the user out first; opened from settings
  /// it keeps the session and offers a way back. The saved order drives what appears: an invoice
  /// form, payment instructions, automatic polling, or the paid-state actions.
  /// </summary>
  void ShowLicenceScreen(bool fromSettings) {
   if (!fromSettings) {
    signedIn = false; owner = false; nav.Visible = false;
    header.Text = "Mwanzo";
   }
   Clear();
   var col = Column();
   col.MaximumSize = new System.Drawing.Size(560, 0);
   // Status reports whether a licence is usable, whether it is permanent, and the paid-through
   // time for a term licence.
   bool licenceOk = RetailLicense.Status(out var permanent, out var due);
   col.Controls.Add(Label(licenceOk ? "AldaRo licence" : "Activate AldaRo", 18, true));
   if (licenceOk) {
    string lt;
    if (permanent) lt = "One-off licence active for this computer.";
    else {
     // The paid-through day is compared in local time. On that day it shows "Paid through"; from
     // the next day it shows the grace notice, with the lock date two days after the paid-through
     // day.
     DateTime paid = ((DateTime)due).ToLocalTime().Date; bool overdue = DateTime.Today > paid;
     lt = overdue ? "Grace period active (due " + paid.ToString("yyyy-MM-dd",
        System.Globalization.CultureInfo.InvariantCulture) + ") · App locks "
        + paid.AddDays(2).ToString("yyyy-MM-dd",
          System.Globalization.CultureInfo.InvariantCulture) + "."
        : "Paid through " + paid.ToString("yyyy-MM-dd",
          System.Globalization.CultureInfo.InvariantCulture) + " (2-day grace period before lock).";
    }
    col.Controls.Add(Label(lt, 10, true));
   } else {
    col.Controls.Add(Label("Choose a plan below to create an invoice and activate directly on this computer.", 10, false));
   }

   // The saved order persists across screens. It drives everything below, and the secret saved
   // with it authenticates every later portal call.
   var order = RetailLicense.LoadOrder();
   var orderSecret = order != null ? RetailLicense.StrVal(order, "secret") : "";
   var orderState = order != null ? RetailLicense.StrVal(order, "state") : "";

   // With no usable order, the invoice form is built only when the current licence is not
   // permanent.
   if (order == null || orderSecret == "") {
    if (!permanent) {
     var name = Field(); name.Width = 360;
     if (shop.Configured) name.Text = shop.Name;
     col.Controls.Add(Label("Billing name on invoice and receipt")); col.Controls.Add(name);
     var phone = Field(false); phone.Width = 360; phone.MaxLength = 32;
     if (shop.Configured) phone.Text = shop.Setting("shop_phone");
     col.Controls.Add(Label("Phone number (required)")); col.Controls.Add(phone);
     var email = Field(false); email.Width = 360; email.MaxLength = 120;
     col.Controls.Add(Label("Email address (optional)")); col.Controls.Add(email);
     var plan = Options(RetailLicense.PlanLabels); plan.Width = 360;
     col.Controls.Add(Label("Licence plan")); col.Controls.Add(plan);
     // Checks the billing name is 1–100 characters and the phone number 9–32 after trimming. The
     // email is lower-cased and sent only when non-empty.
     col.Controls.Add(Brand.Button("Create invoice", delegate {
      string shopName = name.Text.Trim();
      if (shopName == "" || shopName.Length > 100) throw new InvalidOperationException("Enter a billing name.");
      string shopPhone = phone.Text.Trim();
      if (shopPhone.Length < 9 || shopPhone.Length > 32) throw new InvalidOperationException("Enter a valid phone number.");
      string shopEmail = email.Text.Trim().ToLowerInvariant();
      // A new secret is made locally and sent with the request. It is then added to the saved
      // response so later status, invoice and receipt calls can use it.
      string newSecret = RetailLicense.NewSecret();
      string planCode = RetailLicense.PlanCodes[plan.SelectedIndex];
      var req = new System.Collections.Generic.Dictionary<string, object> {
        { "action", "create" }, { "name", shopName }, { "phone", shopPhone },
        { "merchant", RetailLicense.MerchantId }, { "device", RetailLicense.DeviceId },
        { "edition", "Mwanzo" }, { "platform", "Windows" }, { "cadence", planCode }
      };
      if (shopEmail != "") req["email"] = shopEmail;
      var resp = RetailLicense.CallPortal(newSecret, req);
      resp["secret"] = newSecret; RetailLicense.SaveOrder(resp);
      // Rebuilding the screen shows the order in its new state, usually with payment instructions.
      ShowLicenceScreen(fromSettings);
     }, true));
    }
   } else {

   string orderId = RetailLicense.StrVal(order, "id");
   string orderCadence = RetailLicense.StrVal(order, "cadence");
   string orderName = RetailLicense.StrVal(order, "name");
   // The price may be missing or null in the saved order, in which case it reads as 0. The number
   // is converted with the invariant culture.
   long ksh = 0; if (order.TryGetValue("ksh", out var ksObj) && ksObj != null)
    ksh = Convert.ToInt64(ksObj, System.Globalization.CultureInfo.InvariantCulture);
   col.Controls.Add(Label(orderId + "  ·  " + RetailLicense.PlanTitle(orderCadence)
     + " (KSh " + ksh.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + ")", 12, true));
   string voucher = RetailLicense.StrVal(order, "voucher");
   if (voucher != "") col.Controls.Add(Label("30% first-subscription discount applied automatically!", 10, true));
   if (orderName != "") col.Controls.Add(Label("Billing name: " + orderName, 10, false));

   // Open order: show the payment instructions, any rejection reason and a field for the
   // transaction code.
   if (orderState == "open") {
    string reject = RetailLicense.StrVal(order, "rejectReason");
    if (reject != "") {
     var rejectLabel = Label(reject, 10, true);
     rejectLabel.MaximumSize = new System.Drawing.Size(500, 0);
     col.Controls.Add(rejectLabel);
    }
    var pay = Label("Pay via M-Pesa → Lipa na M-Pesa → Buy Goods and Services:\nTill 5550100 · Meridian Trading · KSh "
      + ksh.ToString("N0", System.Globalization.CultureInfo.InvariantCulture));
    pay.MaximumSize = new System.Drawing.Size(500, 0);
    col.Controls.Add(pay);
    var actL = new FlowLayoutPanel { AutoSize = true, BackColor = System.Drawing.Color.Transparent };
    actL.Controls.Add(Brand.Button("Copy Till 5550100", delegate {
      Clipboard.SetText("5550100"); MessageBox.Show(this, "Till 5550100 copied.", "AldaRo"); }, false));
    actL.Controls.Add(Brand.Button("View / print invoice", delegate {
      var inv = RetailLicense.CallPortal(orderSecret, new System.Collections.Generic.Dictionary<string, object> { { "action", "invoice" } });
      RetailLicense.OpenHtmlDocument(RetailLicense.StrVal(inv, "html"), "invoice-" + orderId); }, false));
    col.Controls.Add(actL);
    // The code box upper-cases as it is typed. The submit handler trims it and allows only 8 to 16
    // characters.
    var code = Field(); code.Width = 260; code.CharacterCasing = CharacterCasing.Upper;
    col.Controls.Add(Label("M-Pesa transaction code")); col.Controls.Add(code);
    var actions = new FlowLayoutPanel { AutoSize = true, BackColor = System.Drawing.Color.Transparent };
    actions.Controls.Add(Brand.Button("Submit code for verification", delegate {
      string claim = code.Text.Trim().ToUpperInvariant();
      if (claim.Length < 8 || claim.Length > 16) throw new InvalidOperationException("Enter the M-Pesa transaction code (8–16 letters/digits).");
      var resp = RetailLicense.CallPortal(orderSecret, new System.Collections.Generic.Dictionary<string, object> { { "action", "reference" }, { "reference", claim } });
      // The reply is saved with the secret, and the screen is rebuilt; a review state moves it to
      // the polling view.
      resp["secret"] = orderSecret; RetailLicense.SaveOrder(resp);
      ShowLicenceScreen(fromSettings);
    }, true));
    actions.Controls.Add(Brand.Button("Change plan", delegate {
      // After confirmation the saved order is cleared, and the rebuilt screen shows the invoice
      // form again.
      if (MessageBox.Show(this, "Start a new invoice with a different plan?", "AldaRo", MessageBoxButtons.YesNo) == DialogResult.Yes) { RetailLicense.ClearOrder(); ShowLicenceScreen(fromSettings); }
    }));
    col.Controls.Add(actions);
   } else if (orderState == "review" || orderState == "approved") {
    string claim = RetailLicense.StrVal(order, "claim");
    var keep = Label(orderState == "approved"
      ? "Payment verified! Signing your licence now — this computer will activate automatically in a few seconds…"
      : "Payment code " + (claim != "" ? claim + " " : "") + "submitted. Checking automatically every few seconds — this computer will activate as soon as Privovik verifies your deposit.");
    keep.MaximumSize = new System.Drawing.Size(500, 0);
    col.Controls.Add(keep);
    // Auto-poll: every 6s ask for status; activate automatically the moment
    // Privovik verifies the deposit.
    var poll = new Timer { Interval = 6000 };
    poll.Tick += delegate {
     // The portal call runs on a thread-pool thread so the window stays responsive. Results that
     // touch the UI go back through BeginInvoke, and only while the form is alive.
     System.Threading.ThreadPool.QueueUserWorkItem(delegate {
       try {
        var st = RetailLicense.CallPortal(orderSecret,
          new System.Collections.Generic.Dictionary<string, object> { { "action", "status" } });
        st["secret"] = orderSecret; RetailLicense.SaveOrder(st);
        string sState = RetailLicense.StrVal(st, "state"), sLease = RetailLicense.StrVal(st, "lease");
        // Once the state is paid and a lease is returned, it activates, stops polling on the UI
        // thread, and returns to settings or to Gate.
        if (sState == "paid" && sLease != "") {
         RetailLicense.Activate(sLease);
         if (!IsDisposed && IsHandleCreated) BeginInvoke((Action)(() => {
           poll.Stop(); poll.Dispose();
           MessageBox.Show(this, "Licence activated on this computer!", "AldaRo");
           if (fromSettings) Settings("Licence active."); else Gate();
         }));
        } else if (sState == "open" && !IsDisposed && IsHandleCreated) {
         BeginInvoke((Action)(() => { poll.Stop(); poll.Dispose(); ShowLicenceScreen(fromSettings); }));
        }
       } catch { }
      });
    };
    // Clear disposes this column when the user leaves, which stops the polling.
    col.Disposed += delegate { poll.Stop(); poll.Dispose(); };
    poll.Start();
    var actL = new FlowLayoutPanel { AutoSize = true, BackColor = System.Drawing.Color.Transparent };
    actL.Controls.Add(Brand.Button("Check status & activate", delegate {
      var resp = RetailLicense.CallPortal(orderSecret, new System.Collections.Generic.Dictionary<string, object> { { "action", "status" } });
      resp["secret"] = orderSecret; RetailLicense.SaveOrder(resp);
      string leaseText = RetailLicense.StrVal(resp, "lease");
      // The manual check activates only when the state is paid and a lease is present; otherwise
      // it reports that review is still pending and redraws.
      if (RetailLicense.StrVal(resp, "state") == "paid" && leaseText != "") {
       RetailLicense.Activate(leaseText);
       MessageBox.Show(this, "Licence activated on this computer!", "AldaRo");
       if (fromSettings) Settings("Licence active."); else Gate();
      } else {
       MessageBox.Show(this, "Still under review. Try again shortly after Privovik confirms your deposit.", "AldaRo");
       ShowLicenceScreen(fromSettings);
      }
    }, true));
    actL.Controls.Add(Brand.Button("View / print invoice", delegate {
      var inv = RetailLicense.CallPortal(orderSecret, new System.Collections.Generic.Dictionary<string, object> { { "action", "invoice" } });
      RetailLicense.OpenHtmlDocument(RetailLicense.StrVal(inv, "html"), "invoice-" + orderId); }, false));
    col.Controls.Add(actL);
   } else if (orderState == "paid") {
    string refText = RetailLicense.StrVal(order, "reference");
    col.Controls.Add(Label("Payment verified" + (refText != "" ? " · Ref " + refText : "") + ".", 10, false));
    var actP = new FlowLayoutPanel { AutoSize = true, BackColor = System.Drawing.Color.Transparent };
    // Shown unless a permanent licence is already active. The caption is Refresh while any licence
    // is active and Activate otherwise.
    if (!licenceOk || !permanent) {
     actP.Controls.Add(Brand.Button(licenceOk ? "Refresh offline licence" : "Activate licence now", delegate {
       var resp = RetailLicense.CallPortal(orderSecret, new System.Collections.Generic.Dictionary<string, object> { { "action", "status" } });
       resp["secret"] = orderSecret; RetailLicense.SaveOrder(resp);
       string leaseText = RetailLicense.StrVal(resp, "lease");
       if (leaseText != "") {
        RetailLicense.Activate(leaseText);
        MessageBox.Show(this, "Licence updated.", "AldaRo");
        if (fromSettings) ShowLicenceScreen(true); else Gate();
       } else {
        // A paid order with no lease yet is reported as an error instead of being activated.
        throw new InvalidOperationException("No active licence file returned yet. Contact support if this persists.");
       }
     }, true));
    }
    actP.Controls.Add(Brand.Button("View / print payment receipt", delegate {
     var rec = RetailLicense.CallPortal(orderSecret, new System.Collections.Generic.Dictionary<string, object> { { "action", "receipt" } });
     RetailLicense.OpenHtmlDocument(RetailLicense.StrVal(rec, "html"), "receipt-" + orderId); }, false));
    // Renewing is offered only for term licences, and it clears the saved order so a new invoice
    // can be made.
    if (!permanent) {
     actP.Controls.Add(Brand.Button("Renew / upgrade licence", delegate {
      if (MessageBox.Show(this, "Start a new licence invoice?", "AldaRo", MessageBoxButtons.YesNo) == DialogResult.Yes) { RetailLicense.ClearOrder(); ShowLicenceScreen(fromSettings); }
     }, false));
    }
    col.Controls.Add(actP);
   }
   }

   // The fallback section appears in every order state.
   col.Controls.Add(Label("Offline or support fallback", 11, true));
   var offline = new FlowLayoutPanel { AutoSize = true, BackColor = System.Drawing.Color.Transparent };
   offline.Controls.Add(Brand.Button("Open licence file", delegate {
     using (var pick = new OpenFileDialog { Filter = "Privovik licence|*.privovik-licence" }) {
      // Activates from the whole text of a chosen licence file without going to the portal.
      if (pick.ShowDialog(this) == DialogResult.OK) { RetailLicense.Activate(System.IO.File.ReadAllText(pick.FileName));
       MessageBox.Show(this, "Licence activated on this computer!", "AldaRo");
       if (fromSettings) Settings("Licence active."); else Gate(); }
     }
   }, false));
   offline.Controls.Add(Brand.Button("Copy device details", delegate {
    // Copies the shop and device details as JSON for support, always with a monthly cadence; the
    // shop name is blank until the shop is configured.
    var req = new System.Collections.Generic.Dictionary<string, object> {
      { "name", shop.Configured ? shop.Name : "" }, { "merchant", RetailLicense.MerchantId },
      { "device", RetailLicense.DeviceId }, { "edition", "Mwanzo" },
      { "platform", "Windows" }, { "cadence", "monthly" }
    };
    Clipboard.SetText(new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(req));
    MessageBox.Show(this, "Copied shop & device details (Device code: " + RetailLicense.Device + ").", "AldaRo"); }, false));
   if (fromSettings) offline.Controls.Add(Brand.Button("Back to settings", delegate { Settings(); }));
   col.Controls.Add(offline);
   col.Controls.Add(Label("Support: Call / WhatsApp +254 700 000 000 · meridian.example"));
   PlaceCenter(page, col);
  }

  /// <summary>
  /// Flips the user's collapse choice and lays the sidebar out again.
  /// </summary>
  void ToggleSidebar() {
   sidebarCollapsed = !sidebarCollapsed;
   ArrangeSidebar();
  }

  /// <summary>
  /// Lays out the sidebar as a left column. It is collapsed to S(64) when the user chose it or the
  /// window is under S(960) wide, and otherwise S(216). Every button is stretched to the sidebar
  /// width minus padding. The constructor calls it before any button exists, when it only sets the
  /// column up.
  /// </summary>
  void ArrangeSidebar() {
   bool narrow = ClientSize.Width < Brand.S(960);
   bool collapsed = sidebarCollapsed || narrow;
   nav.Dock = DockStyle.Left;
   nav.FlowDirection = FlowDirection.TopDown;
   nav.AutoSize = false;
   nav.WrapContents = false;
   nav.Width = collapsed ? Brand.S(64) : Brand.S(216);
   nav.Padding = new Padding(
     collapsed ? Brand.S(8) : Brand.S(12),
     Brand.S(12), collapsed ? Brand.S(8) : Brand.S(12), Brand.S(12));
   foreach (var button in nav.Controls.OfType<Button>()) {
    button.Width = nav.Width - nav.Padding.Horizontal;
    button.Height = Brand.S(42);
    // Buttons without a Tag get their current text stored as the full caption, which keeps the
    // caption when it is hidden later.
    button.Tag = button.Tag ?? button.Text;
    string full = Convert.ToString(button.Tag);
    // Only the toggle changes its own text and alignment. Destination buttons are drawn by their
    // Paint handler, which clears the button and hides the caption when the sidebar is narrow.
    if (full == "__toggle") {
     button.Text = collapsed ? "☰" : "☰   Menu";
     button.TextAlign = collapsed ? System.Drawing.ContentAlignment.MiddleCenter
       : System.Drawing.ContentAlignment.MiddleLeft;
     button.Padding = collapsed ? Padding.Empty : new Padding(Brand.S(12), 0, 0, 0);
    } else {
     button.Text = full;
     button.Padding = collapsed ? new Padding(0) : new Padding(Brand.S(38), 0, Brand.S(8), 0);
    }
    button.Invalidate();
   }
  }

  /// <summary>
  /// Adds a sidebar button that opens a screen. Any exception from the screen builder is shown as a
  /// message box instead of escaping the click. Its Paint handler draws the active and hover tiles,
  /// the icon, and the caption unless the sidebar is compact.
  /// </summary>
  void Destination(string caption, string icon, Action open) {
   var button = new Button {
     Text = caption, Tag = caption, AutoSize = false, Width = Brand.S(186), Height = Brand.S(42),
     FlatStyle = FlatStyle.Flat, BackColor = Brand.Navy,
     ForeColor = System.Drawing.Color.FromArgb(203, 213, 225), Font = Brand.SemiBold(9.5f),
     TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
     Padding = new Padding(Brand.S(38), 0, Brand.S(8), 0),
     Margin = new Padding(0, 2, 0, 2), Cursor = Cursors.Hand, UseVisualStyleBackColor = false
   };
   button.FlatAppearance.BorderSize = 0;
   button.Click += delegate {
    try { open(); }
    catch (Exception failure) { MessageBox.Show(this, failure.Message,
      "AldaRo", MessageBoxButtons.OK, MessageBoxIcon.Information); }
   };
   button.Paint += delegate(object sender, PaintEventArgs e) {
    var graphics = e.Graphics;
    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
    // A button is active when its Tag equals activeDestination, which Heading and Active set.
    bool active = Convert.ToString(button.Tag) == activeDestination;
    // The collapsed width of S(64) is at or below S(78), so collapsed buttons draw only a centred
    // icon; the expanded width of S(216) draws the icon at the left with the caption.
    bool compact = nav.Width <= Brand.S(78);
    graphics.Clear(Brand.Navy);
    var tile = new System.Drawing.Rectangle(0, 2, button.Width - 1, button.Height - 4);
    if (active) {
     using (var path = Brand.RoundedRect(tile, Brand.S(10)))
     using (var fill = new System.Drawing.SolidBrush(Brand.Blue))
      graphics.FillPath(fill, path);
    } else if (button.ClientRectangle.Contains(button.PointToClient(Cursor.Position))) {
     using (var path = Brand.RoundedRect(tile, Brand.S(10)))
     using (var hover = new System.Drawing.SolidBrush(Brand.SidebarHover))
      graphics.FillPath(hover, path);
    }
    var color = active ? System.Drawing.Color.White : System.Drawing.Color.FromArgb(203, 213, 225);
    int iconSize = Brand.S(18);
    int iconX = compact ? (button.Width - iconSize) / 2 : Brand.S(12);
    LoginView.Icon(graphics, icon, color, iconX, (button.Height - iconSize) / 2, iconSize);
    if (!compact)
     TextRenderer.DrawText(graphics, Convert.ToString(button.Tag), button.Font,
       new System.Drawing.Rectangle(Brand.S(38), 0, button.Width - Brand.S(44), button.Height),
       color, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
   };
   button.MouseEnter += delegate { button.Invalidate(); };
   button.MouseLeave += delegate { button.Invalidate(); };
   nav.Controls.Add(button);
  }

  /// <summary>
  /// Marks a destination as active and repaints every sidebar button so the highlight moves.
  /// </summary>
  void Active(string title) {
   activeDestination = title;
   foreach (var button in nav.Controls.OfType<Button>()) button.Invalidate();
  }

  /// <summary>
  /// Adds a bottom strip with today's sales, transaction count, goods in stock and shift status. It
  /// refreshes every minute until Clear disposes the strip.
  /// </summary>
  void AddTradingStatus() {
   var strip = new TableLayoutPanel {
     Dock = DockStyle.Bottom, Height = Brand.S(64),
     BackColor = Brand.Navy, ColumnCount = 4, RowCount = 2,
     Padding = new Padding(Brand.S(16), Brand.S(6), Brand.S(16), Brand.S(6))
   };
   for (int i = 0; i < 4; i++) strip.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
   strip.RowStyles.Add(new RowStyle(SizeType.Percent, 42));
   strip.RowStyles.Add(new RowStyle(SizeType.Percent, 58));
   string[] captions = { "TODAY'S SALES", "TRANSACTIONS", "ITEMS IN STOCK", "SHIFT STATUS" };
   Label[] values = new Label[4];
   for (int i = 0; i < captions.Length; i++) {
    var caption = Label(captions[i], 8, true);
    caption.ForeColor = System.Drawing.Color.FromArgb(148, 163, 184);
    caption.Margin = new Padding(8, 1, 0, 0);
    var value = Label("", 11.5f, true);
    value.ForeColor = System.Drawing.Color.White;
    value.Margin = new Padding(8, 0, 0, 0);
    strip.Controls.Add(caption, i, 0);
    strip.Controls.Add(value, i, 1);
    values[i] = value;
   }
   Action update = delegate {
    // Today's sales match the first ten characters of the sold column against an invariant
    // yyyy-MM-dd date, so they depend on sold starting with an ISO date. DateTime.Today is read on
    // each update, so the figures move to a new day at midnight.
    var today = shop.Db.Run("SELECT COALESCE(SUM(total),0),COUNT(*) FROM sale WHERE substr(sold,1,10)=?",
      DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture))[0];
    values[0].Text = "KSh " + Shop.Money(today[0]);
    values[1].Text = today[1];
    // Counts only goods with stock above zero; services and sold-out items are left out.
    values[2].Text = shop.Db.One("SELECT COUNT(*) FROM product WHERE kind='Goods' AND stock>0");
    bool open = shop.OpenShift != "";
    values[3].Text = "● " + (open ? "Open" : "Closed");
    values[3].ForeColor = open ? System.Drawing.Color.FromArgb(52, 211, 153)
      : System.Drawing.Color.FromArgb(251, 191, 36);
   };
   update();
   var timer = new Timer { Interval = 60000 };
   timer.Tick += delegate { update(); };
   // The timer is disposed with the strip, so an abandoned checkout screen stops querying the
   // database.
   strip.Disposed += delegate { timer.Dispose(); };
   timer.Start();
   page.Controls.Add(strip);
  }
 }
}
