/*
 * checks the control on the example page over HTTP, through the rendered images, checkboxes and
 * status line. Each test starts from a fresh Get and chains Page.Post calls, so its state travels
 * only in the hidden fields posted back. The status reads "image N, page P of T, K per page", with
 * N counting from 0 and P from 1; the album holds seven images, 1.png to 7.png.
 */
using Xunit;

namespace ImageTable.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one Host for all these tests and dispose it after them, so
    /// the example server starts and stops once.
    /// </summary>
    public class ImageTableTests : IClassFixture<Host>
    {
        private readonly Host _host;

        public ImageTableTests(Host host)
        {
            _host = host;
        }

        [Fact]
        public void OpensTheAlbumOnItsFirstPage()
        {
            var page = _host.Get();

            Assert.Equal(new[] { "/Albums/1.png", "/Albums/2.png", "/Albums/3.png" }, page.Images);
            Assert.Contains("src=\"/Albums/1.png\" style=\"height:31px;width:41px;\"", page.Html);
            Assert.Contains("src=\"/Albums/3.png\" style=\"height:33px;width:43px;\"", page.Html);
            // checkboxes are named from chkbox0 within the page, so a three-image page stops at
            // chkbox2.
            Assert.Contains("name=\"Album$chkbox2\"", page.Html);
            Assert.DoesNotContain("chkbox3", page.Html);
            Assert.Equal("image 0, page 1 of 3, 3 per page", page.Status);
            Assert.Equal("/Albums/1.png", page.Picture);

            var empty = page.Post("OpenEmpty=Open empty");
            Assert.Empty(empty.Images);
            Assert.Equal("image 0, page 0 of 0, 0 per page", empty.Status);
        }

        [Fact]
        public void ClickingAnImagePicksIt()
        {
            // page two shows 4.png to 6.png, and clicking Album$2 there picks image 4, which is
            // 5.png.
            var page = _host.Get().Post("PageBox=2", "Open=Open").Post("Album$2.x=5", "Album$2.y=5");

            Assert.Equal("image 4, page 2 of 3, 3 per page", page.Status);
            Assert.Equal("/Albums/5.png", page.Picture);
        }

        [Fact]
        public void TickedImagesAreKeptAcrossPostbacks()
        {
            var page = _host.Get();

            Assert.Equal("none", page.Post("Ticked=Ticked").Ticked);

            page = page.Post("Album$chkbox0=on", "Album$chkbox2=on", "Ticked=Ticked");
            Assert.Equal("/Albums/1.png, /Albums/3.png", page.Ticked);

            // chkbox0 is left out of this post, as a browser leaves out an unticked box, so only
            // 3.png stays ticked.
            page = page.Post("Album$chkbox2=on", "Ticked=Ticked");
            Assert.Equal("/Albums/3.png", page.Ticked);
        }

        [Fact]
        public void StepsTurnPagesAndWrapAtBothEnds()
        {
            var first = _host.Get();

            // Previous on image 0 wraps to image 6 on the short last page, which holds only 7.png.
            // Next from there wraps back to image 0.
            var last = first.Post("Previous=Previous");
            Assert.Equal("image 6, page 3 of 3, 3 per page", last.Status);
            Assert.Equal(new[] { "/Albums/7.png" }, last.Images);
            Assert.Equal("/Albums/7.png", last.Picture);

            Assert.Equal("image 0, page 1 of 3, 3 per page", last.Post("Next=Next").Status);

            // Next moves one image at a time and turns the page only past its last image: two
            // steps reach image 2, and the third lands on image 3 on page 2.
            var endOfPage = first.Post("Next=Next").Post("Next=Next");
            Assert.Equal("image 2, page 1 of 3, 3 per page", endOfPage.Status);
            var nextPage = endOfPage.Post("Next=Next");
            Assert.Equal("image 3, page 2 of 3, 3 per page", nextPage.Status);
            Assert.Equal("/Albums/4.png", nextPage.Picture);

            var back = nextPage.Post("Previous=Previous");
            Assert.Equal("image 2, page 1 of 3, 3 per page", back.Status);
            Assert.Equal(new[] { "/Albums/1.png", "/Albums/2.png", "/Albums/3.png" }, back.Images);
            Assert.Equal("/Albums/3.png", back.Picture);
        }

        [Fact]
        public void GoesToAPageWithinTheAlbumOnly()
        {
            var page = _host.Get().Post("PageBox=2", "GoToPage=Go to page");
            Assert.Equal(new[] { "/Albums/4.png", "/Albums/5.png", "/Albums/6.png" }, page.Images);
            Assert.Equal("image 3, page 2 of 3, 3 per page", page.Status);

            // both posts start from the same page-two state, and pages 0 and 9 fall outside 1 to
            // 3, so the state stays unchanged.
            Assert.Equal("image 3, page 2 of 3, 3 per page", page.Post("PageBox=0", "GoToPage=Go to page").Status);
            Assert.Equal("image 3, page 2 of 3, 3 per page", page.Post("PageBox=9", "GoToPage=Go to page").Status);
        }

        [Fact]
        public void ChangingImagesPerPageGoesBackToPageOneAndCapsAtTheCount()
        {
            var page = _host.Get().Post("PageBox=2", "GoToPage=Go to page");

            // seven images at two per page make four pages, and the image goes back to 0.
            var two = page.Post("PerPageBox=2", "PerPage=Per page");
            Assert.Equal("image 0, page 1 of 4, 2 per page", two.Status);
            Assert.Equal(new[] { "/Albums/1.png", "/Albums/2.png" }, two.Images);

            // this post starts again from page two, and 20 per page is capped at the seven images.
            Assert.Equal("image 0, page 1 of 1, 7 per page", page.Post("PerPageBox=20", "PerPage=Per page").Status);
        }

        [Fact]
        public void OpenAllShowsEveryImageOnOnePage()
        {
            var page = _host.Get().Post("OpenAll=Open all");

            Assert.Equal(7, page.Images.Length);
            Assert.Equal("image 0, page 1 of 1, 7 per page", page.Status);
        }

        [Fact]
        public void ClearLeavesNoImagesAndZeroes()
        {
            var page = _host.Get().Post("Clear=Clear");

            Assert.Empty(page.Images);
            Assert.Equal("image 0, page 0 of 0, 0 per page", page.Status);
        }

        [Fact]
        public void OpensOnAShortLastPageKeepingImagesPerPage()
        {
            var page = _host.Get().Post("PageBox=3", "Open=Open");
            Assert.Equal(new[] { "/Albums/7.png" }, page.Images);
            Assert.Equal("image 6, page 3 of 3, 3 per page", page.Status);
            Assert.Equal("image 5, page 2 of 3, 3 per page", page.Post("Previous=Previous").Status);

            // from the page-three state, a per-page count of 10 is capped at seven, which gives
            // one page.
            Assert.Equal("image 0, page 1 of 1, 7 per page", page.Post("PageBox=1", "PerPageBox=10", "Open=Open").Status);
        }
    }
}
