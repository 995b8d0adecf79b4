/*
 * Shows a paged grid of album images as image buttons, each in a div with a checkbox, and keeps
 * all paging and selection state in ViewState so it survives postbacks. LoadParameters stores the
 * image paths, the index of the page's first image and the count per page, then rebuilds the
 * children. CreateChildControls runs LoadControl, which computes the page count, picks a default
 * selected image and builds the buttons for the current page. A button click records the selected
 * image and raises PictureChanged. A checkbox change adds or removes an application-relative url
 * in the checked list. The page setters and navigation methods move the low border, clear the
 * selection and rebuild.
 */
#region Using directives

using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web;
using System.Drawing;

#endregion

namespace ImageTable
{
    [Serializable]
    public class ImageTable : CompositeControl
    {
        /// <summary>
        /// Page count cached by CalculatePages. The CurrentPage setter checks against this field,
        /// while NumberOfPages reads the copy kept in ViewState.
        /// </summary>
        [Bindable(true)]
        [Localizable(true)]
        private int _numberofpages;
        private Color _cellColor = System.Drawing.ColorTranslator.FromHtml("#F1F1F1");
        private Color _selectionColor = Color.DarkBlue;

        /// <summary>
        /// Each image path must contain this folder name. The text before its first occurrence is
        /// replaced by "~/" to make an application-relative url, so C:\site\Albums\a.jpg becomes
        /// ~/Albums\a.jpg. A path without it makes IndexOf return -1 and Substring throw.
        /// </summary>
        private string _albumsFolder = "Albums";
        /// <summary>
        /// ViewState keys. The low border is the zero-based index of the page's first image, and
        /// the selected number is a zero-based index into the whole url list.
        /// </summary>
        private string _pagesNumberKey = "PagesNumber";
        private string _selectedUrlsKey = "SelectedUrls";
        private string _lowBorderKey = "LowBorder";
        private string _onPageKey = "OnPage";
        private string _selectedImgUrlKey = "SelectedImageUrl";
        private string _selectedImgNumberKey = "SelectedImageNumber";
        private string _urlsKey = "Urls";

        /// <summary>
        /// _urls is reloaded from ViewState in LoadControl. _page holds only the current page's
        /// paths, so checkbox numbers index into it.
        /// </summary>
        private List<string> _urls;
        private List<string> _selectedurls;
        private List<string> _page;

        // key of the PictureChanged event handlers
        private static readonly object EventSubmitKey = new object();

        /// <summary>
        /// Renders the control's outer element as a div instead of the span a WebControl uses by
        /// default.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        public int NumberOfPages
        {
            get
            {
                if (ViewState[_pagesNumberKey] != null)
                    return (int)ViewState[_pagesNumberKey];
                else
                    return 0;
            }
        }

        /// <summary>
        /// Builds a new list of resolved urls from the stored application-relative paths, so
        /// changing the returned list leaves the stored selection untouched. Returns null until a
        /// checkbox changes after the last ClearSelection.
        /// </summary>
        public List<string> SelectedUrls
        {
            get
            {
                // if there are no selected urls return null
                if(ViewState[_selectedUrlsKey]!=null)
                {
                    List<string> selectedurls = new List<string>();

                foreach(var path in (List<string>)ViewState[_selectedUrlsKey])
                    selectedurls.Add(ResolveUrl(path));

                    return selectedurls;
                }
                else
                     return null;
            }
        }

        /// <summary>
        /// The 1-based page is derived from the low border as lowborder / perpage + 1, so low
        /// border 20 with 10 per page gives page 3. Returns 0 before parameters are loaded or when
        /// per page is 0.
        /// </summary>
        public int CurrentPage
        {
            get
            {
                if (ViewState[_onPageKey] != null && ViewState[_lowBorderKey] != null && (int)ViewState[_onPageKey] > 0)
                {
                    int btnsonpage = (int)ViewState[_onPageKey];
                    int lowborder = (int)ViewState[_lowBorderKey];
                    return (lowborder / btnsonpage) + 1;
                }
                else
                    return 0;
            }
            // Values outside 1.._numberofpages are ignored. A valid page moves the low border to
            // its first image, so page 3 at 10 per page gives 20. It then clears the selection and
            // rebuilds, which selects that page's first image.
            set
            {
                if (value > 0 && value <= _numberofpages)
                {
                    ViewState[_lowBorderKey] = (value - 1) * ImagesPerPage;
                    ClearSelection();
                    CreateChildControls();
                }
            }
        }
        public int ImagesPerPage
        {
            get
            {
                if (ViewState[_onPageKey] != null)
                    return (int)ViewState[_onPageKey];
                else
                    return 0;
            }
            // Needs _urls already loaded. The value is capped at the image count, e.g. 50 with 12
            // images stores 12. It then returns to the first page and rebuilds, so the page count
            // is recomputed for the new size.
            set
            {
                if (value > _urls.Count)
                {
                    ViewState[_onPageKey] = _urls.Count;
                }
                else
                    ViewState[_onPageKey] = value;

                ClearSelection();

                ViewState[_lowBorderKey] = 0;
                CreateChildControls();
            }
        }
        
        public string SelectedImageUrl
        {
            get
            {
                if (ViewState[_selectedImgUrlKey]!=null)
                {
                    return ResolveUrl((string)ViewState[_selectedImgUrlKey]);
                }
                else
                    return "";
            }
        }
        /// <summary>
        /// This is a zero-based index into the full url list, not into the page. The same 0 is
        /// returned when nothing is stored.
        /// </summary>
        public int SelectedImageNumber
        {
            get
            {
                if (ViewState[_selectedImgNumberKey] != null)
                    return (int)ViewState[_selectedImgNumberKey];
                else
                    return 0;
            }
        }

        /// <summary>
        /// Handlers are kept in the control's Events list under EventSubmitKey. The event fires on
        /// clicks and in-page steps, and also at the end of every rebuild, so handlers see page
        /// changes as well.
        /// </summary>
        [Category("Action"), Description("Raised when the user clicks the imagebutton.")]
        public event EventHandler PictureChanged
        {
            add
            {
                Events.AddHandler(EventSubmitKey, value);
            }
            remove
            {
                Events.RemoveHandler(EventSubmitKey, value);
            }
        }

        /// <summary>
        /// pagenumber is 1-based, so page 2 with 10 per page stores low border 10.
        /// </summary>
        public void LoadParameters(List<string> pathes, int pagenumber, int btnsonpage)
        {
            // low border of images
            int lowborder = (pagenumber - 1) * btnsonpage;

            // set urls and low border and number of buttons on page
            ViewState[_urlsKey] = pathes;
            ViewState[_lowBorderKey] = lowborder;
            ViewState[_onPageKey] = btnsonpage;

            // if more buttons on page are asked than there are images
            // cap them at the count; a short last page shows the rest
            if (btnsonpage > pathes.Count)
            {
                btnsonpage = pathes.Count;
                ViewState[_onPageKey] = btnsonpage;
            }
              
            // discard all child controls and create new ones
            ClearSelection();
            // Because the selection was just cleared, the rebuild selects the page's first image
            // and raises PictureChanged.
            CreateChildControls();
        }

        /// <summary>
        /// Shows every image on one page, as page 1 with as many per page as there are images.
        /// </summary>
        public void LoadParameters(List<string> pathes)
        {
           LoadParameters(pathes, 1, pathes.Count);
        }

        /// <summary>
        /// Nulls the three selection entries. SetDefaults then picks the page's first image on the
        /// next rebuild, and SelectedUrls returns null.
        /// </summary>
        private void ClearSelection()
        {
            ViewState[_selectedImgNumberKey] = null;
            ViewState[_selectedImgUrlKey] = null;
            ViewState[_selectedUrlsKey] = null;
        }

        /// <summary>
        /// Children are cleared first so repeated calls do not add duplicate buttons. With no urls
        /// stored, the control stays empty but PictureChanged is still raised.
        /// </summary>
        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (ViewState[_urlsKey] != null)
            {
                LoadControl();
            }
            base.CreateChildControls();
            OnPictureChanged(EventArgs.Empty);
        }
        /// <summary>
        /// _urls must be set first, because CalculatePages, SetDefaults and GenerateImages all read
        /// it. The checked list field is reset here, while the selection stored in ViewState is
        /// kept.
        /// </summary>
        private void LoadControl()
        {
            _selectedurls = new List<string>();
            _urls = (List<string>)ViewState[_urlsKey];

            CalculatePages();

            SetDefaults();

            GenerateImages();
        }
        /// <summary>
        /// Takes the ceiling of count / per page, so 23 images at 10 per page give 3 pages. A zero
        /// per page value, as an empty album has, gives 0 pages.
        /// </summary>
        private void CalculatePages()
        {
            int onpage = (int)ViewState[_onPageKey];

            // number of images devided by images on one page
            _numberofpages = onpage > 0 ? _urls.Count / onpage : 0;

            // if images are left - add one more page
            if (onpage > 0 && _urls.Count % onpage != 0)
                _numberofpages++;

            // Stored in ViewState so NumberOfPages answers on a postback before any rebuild.
            ViewState[_pagesNumberKey] = _numberofpages;
        }
        /// <summary>
        /// Only missing values are filled in. A selection set just before a rebuild, as
        /// SelectPreviousImage does, survives, and the default selection is the low border index.
        /// </summary>
        private void SetDefaults()
        {
            // if the current image is not setted
            // set current image as the first image on the page

            if (ViewState[_selectedImgNumberKey] == null)
                ViewState[_selectedImgNumberKey] = ViewState[_lowBorderKey];

            // if full url of current is not setted
            // than from Current image number sets url (an empty album has none)

            if (ViewState[_selectedImgUrlKey] == null && _urls.Count > 0)
                UrlToViewState();
        }
        /// <summary>
        /// Turns the stored selected index into a resolved url. The index must lie within _urls or
        /// the indexer throws; with 10 per page, index 12 is the third image of page 2.
        /// </summary>
        private void UrlToViewState()
        {
            // get path
            var path = _urls[(int)ViewState[_selectedImgNumberKey]];

            // delete all to Albums
            var tdel = path.Substring(0, path.IndexOf(_albumsFolder));

            // transform image number to url of the image
            ViewState[_selectedImgUrlKey] = ResolveUrl(path.Replace(tdel, "~/"));
        }
        private void GenerateImages()
        {
            // low border of images
            int lowborder = (int)ViewState[_lowBorderKey];
            // number of images on each page
            int onpage = (int)ViewState[_onPageKey];

            _page = new List<string>();

            // if we don't reach number of images on the page
            // show the rest 
            if (lowborder + onpage > _urls.Count)
            {
                // Trims the last page. With 23 images, low border 20 and 10 per page, onpage
                // becomes 3 and indexes 20 to 22 are shown.
                onpage = _urls.Count - lowborder;
            }

            // borders of the current page
            int upperBorder = lowborder + onpage;
            int lowerBorder = lowborder;

            // choose only images taht are on the current page
            for (; lowerBorder < upperBorder; lowerBorder++)
            {
                _page.Add(_urls[lowerBorder]);
            }

            // turn images into buttons
            var buttonList = TurnImagesIntoButtons(_page);

            // add buttons to the form
            GenerateImageView(buttonList);

            // make onclick handler
            foreach (var button in buttonList)
                button.Click += new ImageClickEventHandler(OnImageButtonClick);
        }
        /// <summary>
        /// Button IDs are 1-based page positions ("1", "2", ...), which OnImageButtonClick turns
        /// back into a list index. Each file is opened as a Bitmap only to read its pixel size, and
        /// the using block disposes it right away. A missing or non-image file makes the Bitmap
        /// constructor throw.
        /// </summary>
        private List<ImageButton> TurnImagesIntoButtons(List<string> page)
        {
            List<ImageButton> list = new List<ImageButton>();
            int count = 0;

            // for each image create button
            foreach (var imgpath in page)
            {
                count++;

                using(Bitmap img = new Bitmap(imgpath))
                {

                // delete all to Albums
                var tdel = imgpath.Substring(0, imgpath.IndexOf(_albumsFolder));

                // create images
                list.Add(new ImageButton()
                {
                    ID = count.ToString(),
                    ImageUrl = ResolveUrl(imgpath.Replace(tdel, "~/")),
                    Visible = true,
                    Width = img.Width,
                    Height = img.Height
                });
                }
            }
            return list;
        }
        /// <summary>
        /// Fits a 150 by 150 box while keeping the aspect ratio, using the smaller scale factor. A
        /// 300 by 200 image gives rateX 0.5 and rateY 0.75, so the size is 150 by 100. It returns a
        /// new bitmap of that size.
        /// </summary>
        private Bitmap Resize(Bitmap img)
        {
            int w = 150;
            int h = 150;
            float ratio = 0f;

            float rateX = 0f;
            float rateY = 0f;

            rateX = w / Convert.ToSingle(img.Width);
            rateY = h / Convert.ToSingle(img.Height);

            if (rateX <  rateY)
            {
                ratio = rateX;
                h = Convert.ToInt32(img.Height * ratio);
            }
            else
            {
                ratio = rateY;
                w = Convert.ToInt32(img.Width * ratio);
            }

            var newimg = new Bitmap(w, h);

            return newimg;
        }
        /// <summary>
        /// Checkbox IDs are 0-based (chkbox0, chkbox1, ...), unlike the 1-based button IDs.
        /// CheckBoxChanged strips the six-character prefix to recover the index into _page.
        /// </summary>
        private void GenerateImageView(List<ImageButton> imageFileList)
        {
            // for each image create a div and add image, line break and checkbox

            HtmlGenericControl container;
            int count = 0;

            foreach (var imgInstance in imageFileList)
            {
                container = new HtmlGenericControl("div");
                container.Attributes.Add("class", "albumimage");

                container.Controls.Add(imgInstance);
                container.Controls.Add(new LiteralControl("<br />"));

                var chk = new CheckBox();
                chk.CheckedChanged += new EventHandler(CheckBoxChanged);
                chk.ID = "chkbox" + count;

                container.Controls.Add(chk);

                count++;

                Controls.Add(container);
            }
        }
        /// <summary>
        /// The button's 1-based ID is turned into a list index, so ID 3 with low border 20 gives
        /// index 22. The saved url is the button's already resolved ImageUrl.
        /// </summary>
        private void OnImageButtonClick(object sender, ImageClickEventArgs e)
        {
            // transform button id to image number
            int lowborder = (int)ViewState[_lowBorderKey];
            ViewState[_selectedImgUrlKey] = ((ImageButton)sender).ImageUrl;
            ViewState[_selectedImgNumberKey] = (int.Parse(((ImageButton)sender).ID)-1) + lowborder;

            OnPictureChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Starts from the list kept in ViewState, so checks from earlier requests accumulate.
        /// Substring(6) drops the "chkbox" prefix, so chkbox4 gives 4, the fifth path on the page,
        /// and _page must already be rebuilt for this request. Unchecking removes only the first
        /// equal url.
        /// </summary>
        private void CheckBoxChanged(object sender, EventArgs e)
        {
            if (ViewState[_selectedUrlsKey] != null)
                _selectedurls = (List<string>)ViewState[_selectedUrlsKey];
            else
                _selectedurls = new List<string>();

            // parse checkbox number
            string chkbox = ((CheckBox)sender).ID.Substring(6);
            int number = int.Parse(chkbox);

            // delete all to Albums, so the getter resolves an application url
            var path = _page[number];
            var tdel = path.Substring(0, path.IndexOf(_albumsFolder));
            var url = path.Replace(tdel, "~/");

            // add and delete urls from list
            if (((CheckBox)sender).Checked)
                _selectedurls.Add(url);
            else
                _selectedurls.Remove(url);
            
            ViewState[_selectedUrlsKey] = _selectedurls;
        }

        /// <summary>
        /// Needs loaded parameters and a stored selection. highborder is the page's last index, so
        /// low border 10 with 10 per page gives 19. From the very last image it wraps to page 1,
        /// and from a page's last image it moves to the next page; either way the rebuild selects
        /// the new page's first image. Otherwise it steps within the page and raises PictureChanged
        /// without rebuilding.
        /// </summary>
        public void SelectNextImage()
        {
            int lowborder = (int)ViewState[_lowBorderKey];
            int highborder = lowborder + (int)ViewState[_onPageKey] - 1;
            int selectednumber = (int)ViewState[_selectedImgNumberKey];

            // if we there's no more next images
            // change page
            if (selectednumber == _urls.Count - 1)
            {
                ViewState[_lowBorderKey] = 0;
                ClearSelection();
                CreateChildControls();
            }
            else if (selectednumber == highborder)
            {
                ViewState[_lowBorderKey] = highborder + 1;
                ClearSelection();
                CreateChildControls();
            }
            else
            {
                selectednumber = selectednumber + 1;
                ViewState[_selectedImgNumberKey] = selectednumber;
                UrlToViewState();
                OnPictureChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// From index 0 it wraps to the last page with the last image selected, so 23 images at 10
        /// per page give low border 20 and selection 22. From a page's first image it goes back one
        /// page and selects that page's last image. The number is set after ClearSelection so
        /// SetDefaults keeps it and derives the url during the rebuild.
        /// </summary>
        public void SelectPreviousImage()
        {
            int lowborder = (int)ViewState[_lowBorderKey];
            int selectednumber = (int)ViewState[_selectedImgNumberKey];

            // if we there's no more previous images
            // change page
            if (selectednumber == 0)
            {
                ClearSelection();
                ViewState[_selectedImgNumberKey] = _urls.Count-1;
                ViewState[_lowBorderKey] = (_numberofpages - 1) * (int)ViewState[_onPageKey];
                CreateChildControls();
            }
            else if (selectednumber == lowborder)
            {
                ClearSelection();
                ViewState[_selectedImgNumberKey] = selectednumber-1;
                ViewState[_lowBorderKey] = lowborder - (int)ViewState[_onPageKey];
                CreateChildControls();
            }
            else
            {
                selectednumber = selectednumber - 1;
                ViewState[_selectedImgNumberKey] = selectednumber;
                UrlToViewState();
                OnPictureChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Removes every stored key including the url list, so the rebuild leaves no children.
        /// PictureChanged still fires, and NumberOfPages, CurrentPage and ImagesPerPage read 0
        /// afterwards.
        /// </summary>
        public void Clear()
        {
            ClearSelection();
            ViewState[_urlsKey] = null;
            ViewState[_lowBorderKey] = null;
            ViewState[_onPageKey] = null;
            ViewState[_pagesNumberKey] = null;
            CreateChildControls();
        }

        #region On event rasing
        /// <summary>
        /// The delegate is looked up at call time, so handlers added or removed through the event
        /// take effect. Nothing happens when no handler is attached.
        /// </summary>
        protected virtual void OnPictureChanged(EventArgs e)
        {
            EventHandler eh = (EventHandler)Events[EventSubmitKey];
            if (eh != null)
            {
                eh(this, e);
            }
        }
        #endregion
    }
}
