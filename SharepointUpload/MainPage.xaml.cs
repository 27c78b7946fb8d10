/*
 * Builds a SharePoint data-entry form. It loads the site's lists into the siteMap control, then
 * loads the chosen list's content types and their fields, and draws one input control per visible
 * field in the contentFields grid. Every server round trip is a ClientContext.ExecuteQueryAsync
 * whose callback arrives on a worker thread and hands the rest of the work back to the UI thread
 * through Dispatcher.BeginInvoke. For document libraries, each selected file is read into memory
 * and uploaded in its own query, and a background thread polls a shared completion counter; once
 * every upload has finished, the grid's values are copied onto each uploaded file's list item. For
 * ordinary lists, the same control-to-field mapping fills one new list item, and each control is
 * found again by name because it is named after its field's Title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;
 
using Microsoft.SharePoint.Client;
using System.Threading;
using System.Windows.Controls.Data;
using System.Collections.ObjectModel;
using System.Windows.Controls.Data.Input;
using System.IO;
using File = Microsoft.SharePoint.Client.File;
 
namespace SharepointUpload
{
    public partial class MainPage : UserControl
    {

        private List<FileInfo> filesToUpload;
        /// <summary>
        /// Holds the current file selection. UploadFiles reads its Files, and UpdateListItems swaps
        /// in a fresh dialog once metadata is written, which drops the old selection.
        /// </summary>
        private OpenFileDialog fileDlg = new OpenFileDialog();
        /// <summary>
        /// Every input control that ParseFieldForDisplay creates is appended here; values are read
        /// back through FindName rather than from this list.
        /// </summary>
        private List<UIElement> uiCollection = new List<UIElement>();
        private ObservableCollection<dynamic> fieldData = new ObservableCollection<dynamic>();
        private Site site;
        private Web currWeb;
        private ListCollection webLists;
        /// <summary>
        /// Content types of the list picked in siteMap, loaded in siteMap_SelectedItemChanged and
        /// read by FillContentTypes.
        /// </summary>
        private ContentTypeCollection contentTypes;
        /// <summary>
        /// Fields of whichever content type was loaded last; FillFields, UpdateListItems and
        /// BuildListItem all read this shared reference.
        /// </summary>
        private FieldCollection fields;        
        private WebCollection allWebs;
        /// <summary>
        /// One context serves every query: each Load only queues a request, which goes to the
        /// server with the next ExecuteQueryAsync on this context.
        /// </summary>
        private ClientContext context;
        private List<HeirarchyInfo> siteMapData = new List<HeirarchyInfo>();
        private List<Field> applicableFields = new List<Field>();
        /// <summary>
        /// Set when a list is chosen in siteMap; its BaseType decides between the upload path and
        /// the add-item path.
        /// </summary>
        private List selectedList;
        /// <summary>
        /// Stays null until FillFields assigns a library's root folder; UploadFiles chooses how to
        /// build each file URL from whether this is null.
        /// </summary>
        private Folder selectedFolder;
        private FolderCollection availableFolders;
        public ContentType selectedContentType;
        /// <summary>
        /// Non-hidden lists shown in siteMap, filled once by FillTreeView.
        /// </summary>
        private List<List> validLists = new List<List>();
        /// <summary>
        /// Raised by upload callbacks on worker threads and read by MonitorUploads on its own
        /// thread; set back to 0 once a batch is done.
        /// </summary>
        private int uploadedFilesComplete = 0;
        /// <summary>
        /// File objects queued by UploadFiles in selection order; UpdateListItems writes metadata
        /// onto each and then clears the list.
        /// </summary>
        public List<File> uploadedFiles = new List<File>();
        /// <summary>
        /// Number of files in the current batch, fixed before any upload query starts so
        /// MonitorUploads has a target to compare against.
        /// </summary>
        private int FileToUploadCount;
        public ListItem newListItem;
        public List<ListItem> uploadFileItems = new List<ListItem>();

 
        /// <summary>
        /// Hides the action row, queues loads of the site, its root web and that web's lists, and
        /// sends them as one asynchronous batch; FillTreeView runs when it returns.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            // A zero-height row hides the upload and add buttons until FillFields gives the row a
            // height of 24.
            GridLength fileButtonMenuSize = new GridLength(0);
            actionRow.Height = fileButtonMenuSize;
            context = ClientContext.Current;
            // Replaces the context taken from the hosting page with one bound to a fixed site
            // address, so every later query goes to that site.
            context = new ClientContext("http://sharepoint.example/");            
            site = context.Site;
            context.Load(site);
            currWeb = context.Web;
            context.Load(currWeb);
            webLists = currWeb.Lists;
            context.Load(webLists);
            // All three loads travel in one round trip; webLists must be loaded before
            // FillTreeView enumerates it.
            context.ExecuteQueryAsync(getWebInfoSucceeded, getWebInfoFailed);
        }

        
        //Executes when context succeeds to load away from the UI thread
        public void getWebInfoSucceeded(object sender, ClientRequestSucceededEventArgs e)
        {
            // The callback runs on a worker thread, and FillTreeView sets ItemsSource on a
            // control, which has to happen on the UI thread.
            Dispatcher.BeginInvoke(FillTreeView);
        }

        public void getWebInfoFailed(object sender, ClientRequestFailedEventArgs e)
        {
            String failstring = e.Message;
            // Puts the server's error text in the status label on the UI thread.
            Dispatcher.BeginInvoke(() => FailedMessage(failstring));
        }

        public void getListInfoFailed(object sender, ClientRequestFailedEventArgs e)
        {
            String failstring = e.Message;
        }

        /// <summary>
        /// Runs after the selected list and its content types are loaded; FillContentTypes then
        /// decides which fields to load.
        /// </summary>
        public void getListInfoSucceeded(object sender, ClientRequestSucceededEventArgs e)
        {
            Dispatcher.BeginInvoke(FillContentTypes);
        }



        /// <summary>
        /// Runs after a content type's fields are loaded; FillFields rebuilds the form from them.
        /// </summary>
        public void getContentFieldsSucceeded(object sender, ClientRequestSucceededEventArgs e)
        {
            Dispatcher.BeginInvoke(FillFields);
        }

        public void getContentFieldsFailed(object sender, ClientRequestFailedEventArgs e)
        {
            String failstring = e.Message;
        }

        public string ListIcon(string listType) 
        {
            return "";
        }


        /// <summary>
        /// Shared by BuildListItem's single-item save and UpdateListItems' per-file metadata
        /// writes, so it can fire once per uploaded file.
        /// </summary>
        public void AddedListItemSuccess(object sender, ClientRequestSucceededEventArgs e)
        {
            Dispatcher.BeginInvoke(AddedListItemSucceedMessage);
        }

        public void AddedListItemFailed(object sender, ClientRequestFailedEventArgs e)
        {
            String failstring = e.Message;
        }


        private void AddedListItemSucceedMessage()
        {
            // selectedList.Title is available because siteMap_SelectedItemChanged loaded the list
            // before any item could be saved.
            statusLbl.Content = "Successfully added new item to list " + selectedList.Title;
            statusLbl.Visibility = Visibility.Visible;
        }

        private void UploadFileSuccess(object sender, ClientRequestSucceededEventArgs e)
        {
            // Callbacks come on worker threads, so the count is raised atomically.
            Interlocked.Increment(ref uploadedFilesComplete);
            // The label reads the counter when the dispatcher runs this, so it may already include
            // uploads that completed later.
            Dispatcher.BeginInvoke(AddedFileSucceedMessage);
        }

        private void GetFoldersSuccess(object sender, ClientRequestSucceededEventArgs e)
        {
            Dispatcher.BeginInvoke(showFolders);
        }

        private void GetFoldersFailed(object sender, ClientRequestFailedEventArgs e)
        {
            String failstring = e.Message;
        }

        /// <summary>
        /// The total is taken from the dialog's current selection; with three files, the second
        /// completion reads "Completed Adding File 2 of 3".
        /// </summary>
        private void AddedFileSucceedMessage()
        {
            statusLbl.Content = "Completed Adding File " +  uploadedFilesComplete.ToString() + " of " + fileDlg.Files.Count().ToString() ;
            statusLbl.Visibility = Visibility.Visible;
        }

        private void UploadFileFailed(object sender, ClientRequestFailedEventArgs e)
        {
            String failstring = e.Message;
            // A failed upload is finished too, so MonitorUploads stops waiting for it.
            Interlocked.Increment(ref uploadedFilesComplete);
            Dispatcher.BeginInvoke(() => FailedMessage(failstring));
        }

        /// <summary>
        /// Every error path that reports to the user goes through here and replaces whatever status
        /// was shown.
        /// </summary>
        private void FailedMessage(string failstring)
        {
            statusLbl.Content = "Error: " + failstring;
            statusLbl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The loaded root folder is used later through selectedFolder, whose ServerRelativeUrl
        /// UploadFiles puts into file URLs.
        /// </summary>
        private void GetFolderSuccess(object sender, ClientRequestSucceededEventArgs e)
        {
        }

        private void GetFolderFailed(object sender, ClientRequestFailedEventArgs e)
        {
            String failstring = e.Message;
        }

        private void GetFileSuccess(object sender, ClientRequestSucceededEventArgs e)
        {
            uploadedFilesComplete++;
        }

        private void GetFileFailed(object sender, ClientRequestFailedEventArgs e)
        {
            String failstring = e.Message;
        }


        /// <summary>
        /// Rebuilds the form for the current fields: it clears old controls and rows, switches the
        /// action buttons by the list's base type, then draws each field that passes the hide rules
        /// and starts the fade-in.
        /// </summary>
        private void FillFields()
        {
            if (contentFields.Children.Count >= 1)
            {
                   contentFields.Children.Clear();
            }

            GridLength rowHeight = new GridLength(24);
            // Row definitions are cleared along with the children, so ParseFieldForDisplay's row
            // numbering restarts at 0.
            contentFields.RowDefinitions.Clear();
            // A local tag only, used by the title-based hide rules below.
            string ListTemplate = "List";
            
            // A document library gets the upload buttons, and its root folder is loaded as the
            // target folder for uploads.
            if (selectedList.BaseType == BaseType.DocumentLibrary)
            {
                ListTemplate = "DocLib";
                addItemBtn.Visibility = Visibility.Collapsed;
                uploadBtn.Visibility = Visibility.Visible;
                selectFilesBtn.Visibility = Visibility.Visible;
                actionRow.Height = rowHeight;
                // From here on, UploadFiles takes its folder branch for this library.
                selectedFolder = selectedList.RootFolder;
                context.Load(selectedFolder);
                context.ExecuteQueryAsync(GetFolderSuccess, GetFolderFailed);
            }

            else
            {
                // Ordinary lists only offer the add-item button, which leads to BuildListItem.
                addItemBtn.Visibility = Visibility.Visible;
                selectFilesBtn.Visibility = Visibility.Collapsed;
                uploadBtn.Visibility = Visibility.Collapsed;
                actionRow.Height = rowHeight;
            }

            bool hidden = false;

            foreach (Field field in fields)
            {
                
                // Reset on each pass, so one hidden field does not hide the fields after it.
                hidden = false;                

                //Condition to hide field from user
                if (field.Hidden || field.ReadOnlyField)
                {
                    // Hidden or read-only fields cannot take a value from the form, so they get no
                    // row.
                    hidden = true;
                }

                // Exact, case-sensitive title matches for system and workflow columns that the
                // form never asks for; for example, a field titled "Created" is skipped in both
                // lists and libraries.
                if (field.Title == "Modified" || field.Title == "Document Modified By" || field.Title == "Created" || field.Title == "Document Created By"
                    || field.Title == "Email internal" || field.Title == "Email External" || field.Title == "Create Email Link" || field.Title == "Request Feedback"
                    || field.Title == "Intralinks Status" || field.Title == "Send to Intralinks?" || field.Title == "Content Type"
                    )
                {
                    hidden = true;
                }

                if (ListTemplate == "List")
                {
                    // In an ordinary list only "Name" is dropped by title; "Title" stays editable.
                    if (field.Title == "Name")
                    {
                        hidden = true;
                    }
                }

                if (ListTemplate == "DocLib")
                {
                    // In a library both "Title" and "Name" are dropped, so a library form never
                    // asks for either.
                    if (field.Title == "Title" || field.Title == "Name")
                    {
                        hidden = true;
                    }
                }

                if (!hidden)
                {
                    // Fields that pass every rule get a row, in the order the field collection
                    // returns them.
                    ParseFieldForDisplay(field);
                }

            }
            FadeIn.Begin();
        }

        /// <summary>
        /// Runs once, after the constructor's batch; only lists not marked Hidden are offered for
        /// selection.
        /// </summary>
        private void FillTreeView()
        {                    
            foreach (List list in webLists)
            {
                if (!list.Hidden)
                {
                    validLists.Add(list);
                }
            }
            siteMap.ItemsSource = validLists;
        }

        /// <summary>
        /// Picks the fields to show. With two or more content types the combo is bound; with
        /// exactly two, each type not named "Folder" has its fields loaded at once, while with
        /// three or more the form waits for a choice in selectContentType. With a single type, its
        /// fields load directly.
        /// </summary>
        private void FillContentTypes()
        {
            if (contentTypes.Count > 1)
            {                
                selectContentType.ItemsSource = contentTypes;
                if (contentTypes.Count < 3)
                {
                    // Each match reassigns fields and sends its own query, so if both types match,
                    // fields ends up pointing at the second one and FillFields runs once per
                    // query.
                    foreach (ContentType ct in contentTypes)
                    {
                        if (ct.Name != "Folder")
                        {
                            fields = ct.Fields;
                            context.Load(fields);
                            context.ExecuteQueryAsync(getContentFieldsSucceeded, getContentFieldsFailed);
                        }
                    }
                    
                }
                
            }

            else
            {
                // A list with a single content type skips the combo and loads that type's fields
                // straight away.
                fields = contentTypes[0].Fields;
                context.Load(fields);
                context.ExecuteQueryAsync(getContentFieldsSucceeded, getContentFieldsFailed);
                
            }

        }


        /// <summary>
        /// Appends one grid row for a field: a bold label in column 0 and an input control in
        /// column 1, named after the field's Title so UpdateListItems and BuildListItem can find it
        /// with FindName. rowCount is read before the row is added, so it is the new row's
        /// zero-based index; with two rows present, the new label and control both go into row 2.
        /// </summary>
        public void ParseFieldForDisplay(Field field)
        {
            SolidColorBrush defaultForeGround = new SolidColorBrush();
            defaultForeGround.Color = Colors.Black;
            RowDefinition row = new RowDefinition();
            row.Height = new GridLength(30);
            int rowCount = contentFields.RowDefinitions.Count;
            Label fieldLabel = new Label();
            
            fieldLabel.Foreground = defaultForeGround;
            fieldLabel.FontWeight = FontWeights.Bold;
            fieldLabel.Margin = new Thickness(5);
            ColumnDefinition tableCol = contentFields.ColumnDefinitions[1];
            // The width of column 1 sizes several of the controls below; for a column with a fixed
            // pixel width, this is that width.
            double ctrlWidth = tableCol.Width.Value;
            
            
            // Matches on the name of the FieldTypeKind value; kinds with no case, and the cases
            // that only break, add no row and no label.
            switch (field.FieldTypeKind.ToString())
            {
                case "Lookup":
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);

                    ComboBox lookupCmbo = new ComboBox();
                    lookupCmbo.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    Grid.SetRow(lookupCmbo, rowCount);
                    Grid.SetColumn(lookupCmbo, 1);
                    lookupCmbo.MinWidth = 200;
                    lookupCmbo.Foreground = defaultForeGround;
                    // The field's Title becomes the control's name, which is how the value is
                    // found again when saving.
                    lookupCmbo.Name = field.Title;
                    lookupCmbo.Width = ctrlWidth;
                    uiCollection.Add(lookupCmbo);
                    contentFields.Children.Add(lookupCmbo);

                    break;

                case "Boolean":
                    //CheckBox on/off
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);
                    // The checkbox's state is later written as true or false; an unset state
                    // leaves the field untouched.
                    CheckBox boolCheck = new CheckBox();
                    boolCheck.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    boolCheck.Foreground = defaultForeGround;
                    boolCheck.Width = 24;
                    Grid.SetRow(boolCheck, rowCount);
                    Grid.SetColumn(boolCheck, 1);
                    boolCheck.Name = field.Title;
                    uiCollection.Add(boolCheck);

                    contentFields.Children.Add(boolCheck);

                    break;

                case "MultiChoice":
                    //Setup for combobox 
                    FieldMultiChoice multi = (FieldMultiChoice)field;
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);
                    ComboBox multiCmbo = new ComboBox();
                    multiCmbo.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    multiCmbo.MinWidth = 200;
                    multiCmbo.Foreground = defaultForeGround;
                    Grid.SetRow(multiCmbo, rowCount);
                    Grid.SetColumn(multiCmbo, 1);
                    multiCmbo.Name = field.Title;
                    multiCmbo.Margin = new Thickness(5);                    
                    multiCmbo.Width = ctrlWidth;
                    string[] multiStrings = multi.Choices;
                    for (int i = 0; i < multiStrings.Length; i++)
                    {
                        multiCmbo.Items.Add(multiStrings[i]);
                    }
                    uiCollection.Add(multiCmbo);
                    // A free-text box shares the combo's cell, aligned right; with the "CUSTOM"
                    // suffix on its name, lookups by the field Title return the combo, not this
                    // box.
                    TextBox multiCustom = new TextBox();
                    multiCustom.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;                    
                    multiCustom.MinWidth = 175;
                    multiCustom.Foreground = defaultForeGround;
                    Grid.SetRow(multiCustom, rowCount);
                    Grid.SetColumn(multiCustom, 1);
                    multiCustom.Name = field.Title + "CUSTOM";
                    contentFields.Children.Add(multiCmbo);
                    contentFields.Children.Add(multiCustom);

                    break;

                case "Currency":
                    //Currency
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);
                    TextBox currencyBox = new TextBox();
                    currencyBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    currencyBox.MinWidth = 200;
                    currencyBox.Foreground = defaultForeGround;
                    Grid.SetRow(currencyBox, rowCount);
                    Grid.SetColumn(currencyBox, 1);
                    currencyBox.Name = field.Title;
                    // Unlike the number and web-address prompts, this starting text is not
                    // filtered out when saving, so it is written as the value unless the user
                    // changes it.
                    currencyBox.Text = "$0.00";
                    uiCollection.Add(currencyBox);
                    contentFields.Children.Add(currencyBox);

                    break;

                case "DateTime":
                    //Setup for datepicker control
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);
                    // The selected date is saved as its string form; with no date picked, nothing
                    // is written.
                    DatePicker picker = new DatePicker();
                    picker.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    picker.MinWidth = 200;
                    picker.Foreground = defaultForeGround;
                    Grid.SetRow(picker, rowCount);
                    Grid.SetColumn(picker, 1);
                    picker.Name = field.Title;
                    uiCollection.Add(picker);
                    
                    contentFields.Children.Add(picker);
               
                    break;

                case "Microsoft.SharePoint.SPFieldMultiChoice":
                    break;

                case "Microsoft.SharePoint.SPFieldMultiColumn":
                    break;

                case "MultiLineText":
                    //Multi-line textbox
                    row.Height = new GridLength(40);
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);
                    TextBox multiLineBox = new TextBox();
                    multiLineBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    multiLineBox.MinWidth = 200;
                    multiLineBox.Foreground = defaultForeGround;
                    Grid.SetRow(multiLineBox, rowCount);
                    Grid.SetColumn(multiLineBox, 1);
                    multiLineBox.TextWrapping = TextWrapping.Wrap;
                    // With wrapping on, the box can grow from 40 to 80 pixels as text is entered.
                    multiLineBox.MaxHeight = 80;
                    multiLineBox.MinHeight = 40;
                    multiLineBox.Name = field.Title;
                    multiLineBox.Width = ctrlWidth;
                    uiCollection.Add(multiLineBox);
                    
                    contentFields.Children.Add(multiLineBox);

                    break;

                case "Note":
                    //Multi-line textbox
                    row.Height = new GridLength(40);
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);
                    TextBox noteMultiLineBox = new TextBox();
                    noteMultiLineBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    noteMultiLineBox.MinWidth = 200;
                    noteMultiLineBox.Foreground = defaultForeGround;
                    Grid.SetRow(noteMultiLineBox, rowCount);
                    Grid.SetColumn(noteMultiLineBox, 1);
                    noteMultiLineBox.TextWrapping = TextWrapping.Wrap;
                    noteMultiLineBox.MaxHeight = 80;
                    noteMultiLineBox.MinHeight = 40;
                    noteMultiLineBox.Name = field.Title;
                    noteMultiLineBox.Width = ctrlWidth;
                    uiCollection.Add(noteMultiLineBox);

                    contentFields.Children.Add(noteMultiLineBox);

                    break;

                case "Number":
                    //Number editor
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);
                    TextBox numBox = new TextBox();
                    numBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    numBox.Foreground = defaultForeGround;
                    numBox.MinWidth = 200;
                    Grid.SetRow(numBox, rowCount);
                    Grid.SetColumn(numBox, 1);
                    numBox.Name = field.Title;
                    // A prompt that UpdateListItems and BuildListItem treat as empty, so it is
                    // never saved.
                    numBox.Text = "Enter Number...";
                    uiCollection.Add(numBox);
                    
                    contentFields.Children.Add(numBox);
                    
                    break;

                case "Microsoft.SharePoint.SPFieldRatingScale":
                    break;

                case "Url":
                    //Link Editing Box
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);
                    TextBox webBox = new TextBox();
                    webBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    webBox.MinWidth = 200;
                    webBox.Foreground = defaultForeGround;
                    Grid.SetRow(webBox, rowCount);
                    Grid.SetColumn(webBox, 1);
                    webBox.Name = field.Title;
                    // A prompt text, skipped on save the same way as the number prompt.
                    webBox.Text = "Enter Web Address...";
                    webBox.Width = ctrlWidth;
                    uiCollection.Add(webBox);
                    contentFields.Children.Add(webBox);

                    break;

                case "Text":
                    //Textbox with limited character count
                    contentFields.RowDefinitions.Add(row);
                    fieldLabel.Content = field.Title;
                    Grid.SetRow(fieldLabel, rowCount);
                    Grid.SetColumn(fieldLabel, 0);
                    contentFields.Children.Add(fieldLabel);
                    TextBox textBox = new TextBox();
                    textBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    textBox.MinWidth = 200;
                    textBox.Foreground = defaultForeGround;
                    Grid.SetRow(textBox, rowCount);
                    Grid.SetColumn(textBox, 1);
                    textBox.Margin = new Thickness(5);
                    // Input is capped at 200 characters.
                    textBox.MaxLength = 200;
                    textBox.Name = field.Title;
                    textBox.Width = ctrlWidth;
                    uiCollection.Add(textBox);
                    contentFields.Children.Add(textBox);

                    break;

                case "Microsoft.SharePoint.SPFieldUser":
                    break;

                default:
                    break;

            }
        }

        private void showFolders()
        {           

        }

        /// <summary>
        /// Loads the chosen content type's fields, replacing the shared fields reference;
        /// FillFields runs when the query returns.
        /// </summary>
        private void selectContentType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The first newly selected item is the chosen content type; with nothing newly
                // selected, indexing AddedItems throws.
                selectedContentType = (ContentType)e.AddedItems[0];
                fields = selectedContentType.Fields;
                context.Load(fields);              

                
                context.ExecuteQueryAsync(getContentFieldsSucceeded, getContentFieldsFailed);
            }

            catch (IndexOutOfRangeException)
            {
                //do nothing
            }

        }

        private void FadeOut_Completed(object sender, EventArgs e)
        {            
        }

        private void FadeIn_Completed(object sender, EventArgs e)
        {
                     
        }



        /// <summary>
        /// Opens the file dialog with multi-select on; UploadFiles later reads the chosen files
        /// from it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            fileDlg.Multiselect = true;
            fileDlg.ShowDialog();
        }

        /// <summary>
        /// Sends two separate queries: one loads the list and its content types and leads to
        /// FillContentTypes, and the other loads the root folder's subfolders.
        /// </summary>
        private void siteMap_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The tree's items are the List objects bound in FillTreeView, so the new value casts
            // straight to List.
            selectedList = (List)e.NewValue;
            context.Load(selectedList);

            contentTypes = selectedList.ContentTypes;
            context.Load(contentTypes);
            context.ExecuteQueryAsync(getListInfoSucceeded, getListInfoFailed);
            // Sent in its own query, after the list query has already been started.
            availableFolders = selectedList.RootFolder.Folders;
            context.Load(availableFolders);
            context.ExecuteQueryAsync(GetFoldersSuccess, GetFoldersFailed);

           
        }

        public void Button_Click_1(object sender, RoutedEventArgs e)
        {
            UploadFiles();
        }

        /// <summary>
        /// AddItem only queues the new item on the context; it reaches the server when
        /// BuildListItem sends its query.
        /// </summary>
        private void addItemBtn_Click(object sender, RoutedEventArgs e)
        {
            newListItem = selectedList.AddItem(new ListItemCreationInformation());
            BuildListItem(newListItem);
        }

 
        /// <summary>
        /// For each selected file, reads the whole file into memory, queues a Files.Add with
        /// Overwrite set, loads the result and sends a query of its own. A background thread then
        /// waits for all uploads to finish before the metadata pass.
        /// </summary>
        public void UploadFiles()
        {
 
            // File is the first selected file, so null means nothing was chosen.
            if (fileDlg.File == null)
            {
                statusLbl.Content = "Error: No files selected.";
                statusLbl.Visibility = Visibility.Visible;
            }

            else
            {
                int fileNumber = 1;
                // The batch size is fixed here, before any callback can raise the completion
                // counter.
                FileToUploadCount = fileDlg.Files.Count();
                foreach (FileInfo fileToUpload in fileDlg.Files)                
                {
                    FileCreationInformation newFile = new FileCreationInformation();
                    // An existing file with the same name is replaced rather than causing the add
                    // to fail.
                    newFile.Overwrite = true;                    
                    // The loop runs on the UI thread, so the text set on the last pass is the one
                    // that stays visible.
                    statusLbl.Content = "Uploading File " + fileNumber.ToString() + " of " + fileDlg.Files.Count().ToString();
                    Stream fileStream = fileToUpload.OpenRead();
                    BinaryReader Reader = new BinaryReader(fileStream);
                    long FileLength = fileToUpload.Length;
                    // The file's full contents go into one array that becomes the upload content.
                    byte[] fileData = Reader.ReadBytes((int)FileLength);                    
                    newFile.Content = fileData;
                    
                    File uploadFile;
                    
                    // selectedFolder is still null when FillFields has not set a library's root
                    // folder.
                    if (selectedFolder == null)
                    {
                        // A bare file name is relative to the folder that the file is added to.
                        newFile.Url = fileToUpload.Name;
                        uploadFile = selectedList.RootFolder.Files.Add(newFile);
                    }

                    else
                    {
                        // The URL is the site's Url followed by the folder's server-relative URL,
                        // a slash and the file name; Site.Url is available because the constructor
                        // loaded the site.
                        newFile.Url = context.Site.Url + selectedFolder.ServerRelativeUrl + "/" + fileToUpload.Name;
                        uploadFile = selectedFolder.Files.Add(newFile);
                    }
                
                    context.Load(uploadFile);                                      

                    // Kept so UpdateListItems can write metadata onto each file once every upload
                    // has completed.
                    uploadedFiles.Add(uploadFile);
                    // One query per file: each call sends whatever is queued on the context,
                    // including this file's Add and Load.
                    context.ExecuteQueryAsync(UploadFileSuccess, UploadFileFailed);

                    // The bytes are already copied into newFile.Content, so closing the reader
                    // (and its stream) here does not affect the upload.
                    Reader.Close();
                    fileNumber++;                    
                }

                // Waiting runs on its own thread because MonitorUploads sleeps, which would freeze
                // the UI if done on the UI thread.
                ThreadStart threadStart = new ThreadStart(MonitorUploads);
                Thread initThread = new Thread(threadStart);
                initThread.Start();
                
            }

               
        }

        /// <summary>
        /// Checks every five seconds, calling itself after each sleep until the completion counter
        /// equals FileToUploadCount; with three files and two done, it sleeps 5000 ms and checks
        /// again.
        /// </summary>
        public void MonitorUploads()        
        {
            if (uploadedFilesComplete == FileToUploadCount)
            {
                // The counter is reset before the metadata pass, so the next batch starts counting
                // from zero.
                uploadedFilesComplete = 0;
                // UpdateListItems reads the form's controls, so it is handed to the UI thread.
                Dispatcher.BeginInvoke(UpdateListItems);
            }

            else
            {
                Thread.Sleep(5000);
                MonitorUploads();
            }

        }

        /// <summary>
        /// For each uploaded file and each field of the current content type, finds the control
        /// named after the field's Title and copies its value into the file's list item under the
        /// field's StaticName. Each file's changes are then committed in a query of their own, and
        /// the selection and file list are reset.
        /// </summary>
        public void UpdateListItems()
        {
            foreach (File file in uploadedFiles)
            {
                foreach (Field curField in fields)
                {
                    // FindName returns null for fields that got no control, such as hidden ones,
                    // and those are skipped.
                    var fieldObj = this.contentFields.FindName(curField.Title);

                    if (fieldObj != null)
                    {
                        // ToString on these controls yields their full type name, which selects
                        // the branch.
                        switch (fieldObj.ToString())
                        {
                            case "System.Windows.Controls.TextBox":
                                TextBox stringBox = fieldObj as TextBox;
                                // The prompts of the number and web address boxes are no values.
                                if (stringBox.Text != "" && stringBox.Text != "Enter Number..." && stringBox.Text != "Enter Web Address...")
                                {
                                    file.ListItemAllFields[curField.StaticName] = stringBox.Text;
                                }
                                break;

                            case "System.Windows.Controls.DatePicker":
                                DatePicker datePicker = fieldObj as DatePicker;
                                // SelectedDate is a nullable date; with no date picked, its
                                // ToString gives an empty string and nothing is written.
                                if (datePicker.SelectedDate.ToString() != "")
                                {
                                    file.ListItemAllFields[curField.StaticName] = datePicker.SelectedDate.ToString();
                                }
                                break;

                            case "System.Windows.Controls.ComboBox":
                                ComboBox combo = fieldObj as ComboBox;
                                if (combo.SelectedItem != null)
                                {
                                    file.ListItemAllFields[curField.StaticName] = combo.SelectedItem.ToString();
                                }
                                break;

                            case "System.Windows.Controls.CheckBox":
                                CheckBox checkBox = fieldObj as CheckBox;
                                // IsChecked is a nullable bool; the two separate tests leave the
                                // field unchanged when it is null.
                                if (checkBox.IsChecked == true)
                                {
                                    file.ListItemAllFields[curField.StaticName] = true;
                                }

                                if (checkBox.IsChecked == false)
                                {
                                    file.ListItemAllFields[curField.StaticName] = false;
                                }
                                break;


                        }
                    }
                }
        
                // Update queues the item changes, and the file is loaded again so its state
                // returns with the same query.
                file.ListItemAllFields.Update();
                context.Load(file);
                context.ExecuteQueryAsync(AddedListItemSuccess, AddedListItemFailed);
            }

            // A fresh dialog drops the previous selection, so the next upload needs a new pick.
            fileDlg = new OpenFileDialog();
            // Clearing is safe here because every update has already been queued and sent.
            uploadedFiles.Clear();

        }

        /// <summary>
        /// Copies the form's values onto a new list item using the same control-to-field mapping as
        /// UpdateListItems, then saves it in a single query whose result is reported through
        /// AddedListItemSuccess or AddedListItemFailed.
        /// </summary>
        internal void BuildListItem(ListItem newUpdatedItem)
        {
            foreach (Field curField in fields)
            {
                // Controls are looked up by the field's Title, but values are stored under
                // StaticName, the field's internal name.
                var fieldObj = this.contentFields.FindName(curField.Title);

                if (fieldObj != null)
                {
                    switch (fieldObj.ToString())
                    {                        
                        case "System.Windows.Controls.TextBox":
                            TextBox stringBox = fieldObj as TextBox;
                            // The prompts of the number and web address boxes are no values.
                            if (stringBox.Text != "" && stringBox.Text != "Enter Number..." && stringBox.Text != "Enter Web Address...")
                            {
                                newUpdatedItem[curField.StaticName] = stringBox.Text;
                            }
                            break;

                        case "System.Windows.Controls.DatePicker":
                            DatePicker datePicker = fieldObj as DatePicker;
                            if (datePicker.SelectedDate.ToString() != "")
                            {
                                // With no date picked, the nullable date's string is empty and the
                                // field is left unset.
                                newUpdatedItem[curField.StaticName] = datePicker.SelectedDate.ToString();
                            }
                            break;

                        case "System.Windows.Controls.ComboBox":
                            ComboBox combo = fieldObj as ComboBox;
                            if (combo.SelectedItem != null)
                            {
                                newUpdatedItem[curField.StaticName] = combo.SelectedItem.ToString();
                            }
                            break;

                        case "System.Windows.Controls.CheckBox":
                            CheckBox checkBox = fieldObj as CheckBox;
                            // An indeterminate checkbox (null) matches neither test, so the field
                            // keeps its default.
                            if (checkBox.IsChecked == true)
                            {
                                newUpdatedItem[curField.StaticName] = true;
                            }

                            if (checkBox.IsChecked == false)
                            {
                                newUpdatedItem[curField.StaticName] = false;
                            }
                            break;
                    }
                }
            }

            // Stored so the success handler's message and any later use refer to the item just
            // sent.
            newListItem = newUpdatedItem;
            context.Load(newListItem);
            context.ExecuteQueryAsync(AddedListItemSuccess, AddedListItemFailed);   




        }
    }
}
