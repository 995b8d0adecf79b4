<%@ Page Language="C#" %>
<%@ Register Assembly="ImageTable" Namespace="ImageTable" TagPrefix="album" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.IO" %>
<script runat="server">
    // full file paths of the album, sorted by name
    private List<string> Paths()
    {
        var paths = new List<string>(Directory.GetFiles(Server.MapPath("~/Albums")));
        paths.Sort(StringComparer.Ordinal);
        return paths;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
            Album.LoadParameters(Paths(), 1, 3);
    }

    protected void Album_PictureChanged(object sender, EventArgs e)
    {
        Picture.ImageUrl = Album.SelectedImageUrl;
        Status.Text = string.Format("image {0}, page {1} of {2}, {3} per page",
            Album.SelectedImageNumber, Album.CurrentPage, Album.NumberOfPages, Album.ImagesPerPage);
    }

    protected void Open_Click(object sender, EventArgs e)
    {
        Album.LoadParameters(Paths(), int.Parse(PageBox.Text), int.Parse(PerPageBox.Text));
    }

    protected void OpenAll_Click(object sender, EventArgs e)
    {
        Album.LoadParameters(Paths());
    }

    protected void OpenEmpty_Click(object sender, EventArgs e)
    {
        Album.LoadParameters(new List<string>(), int.Parse(PageBox.Text), int.Parse(PerPageBox.Text));
    }

    protected void GoToPage_Click(object sender, EventArgs e)
    {
        Album.CurrentPage = int.Parse(PageBox.Text);
    }

    protected void PerPage_Click(object sender, EventArgs e)
    {
        Album.ImagesPerPage = int.Parse(PerPageBox.Text);
    }

    protected void Previous_Click(object sender, EventArgs e)
    {
        Album.SelectPreviousImage();
    }

    protected void Next_Click(object sender, EventArgs e)
    {
        Album.SelectNextImage();
    }

    protected void Ticked_Click(object sender, EventArgs e)
    {
        var urls = Album.SelectedUrls;
        TickedList.Text = urls == null ? "none" : string.Join(", ", urls);
    }

    protected void Clear_Click(object sender, EventArgs e)
    {
        Album.Clear();
    }
</script>
<html>
<head><title>ImageTable example</title></head>
<body>
<form runat="server">
    <album:ImageTable ID="Album" runat="server" OnPictureChanged="Album_PictureChanged" />
    <p><asp:Image ID="Picture" runat="server" /> <asp:Label ID="Status" runat="server" /></p>
    <p>
        page <asp:TextBox ID="PageBox" runat="server" Text="1" />
        per page <asp:TextBox ID="PerPageBox" runat="server" Text="3" />
        <asp:Button ID="Open" runat="server" Text="Open" OnClick="Open_Click" />
        <asp:Button ID="OpenAll" runat="server" Text="Open all" OnClick="OpenAll_Click" />
        <asp:Button ID="OpenEmpty" runat="server" Text="Open empty" OnClick="OpenEmpty_Click" />
        <asp:Button ID="GoToPage" runat="server" Text="Go to page" OnClick="GoToPage_Click" />
        <asp:Button ID="PerPage" runat="server" Text="Per page" OnClick="PerPage_Click" />
    </p>
    <p>
        <asp:Button ID="Previous" runat="server" Text="Previous" OnClick="Previous_Click" />
        <asp:Button ID="Next" runat="server" Text="Next" OnClick="Next_Click" />
        <asp:Button ID="Ticked" runat="server" Text="Ticked" OnClick="Ticked_Click" />
        <asp:Button ID="Clear" runat="server" Text="Clear" OnClick="Clear_Click" />
    </p>
    <p>ticked: <asp:Label ID="TickedList" runat="server" /></p>
</form>
</body>
</html>
