/*
 * Paged help screen. On its first enable it counts pages by looking up the localized keys "<topic
 * key>.Page0", ".Page1" and so on until one is empty. It then shows the first page, and the two
 * buttons step through the pages within range.
 */
using Magic.Gui.Unity.Controls;
using B;
using UnityEngine;

namespace SkiJumping
{
    public class HelpPagesMenu : c.PagedMenuState
    {
        public Button ButtonNextPage;

        public Button ButtonPrevPage;

        public Label LabelTopic;

        public Text TextHelp;

        private int currentPage;

        private int pageCount;

        public override void OnEnable2()
        {
            base.OnEnable2();
            ButtonNextPage.OnClick = OnPageButton;
            ButtonPrevPage.OnClick = OnPageButton;
            // The page count is computed only once and kept across later enables. If no page
            // exists, nothing is shown.
            if (pageCount == 0)
            {
                bool flag = false;
                int num = 0;
                while (!flag)
                {
                    string text = Localizer.Get(LabelTopic.GetKey() + ".Page" + num++, string.Empty);
                    if (string.IsNullOrEmpty(text))
                    {
                        break;
                    }
                    pageCount++;
                }
            }
            if (pageCount > 0)
            {
                currentPage = 0;
                ShowPage();
            }
        }

        private void OnPageButton(Button button)
        {
            // The value is clamped to the top first and then to the bottom. With 3 pages, Next
            // from 2 stays at 2 and Prev from 0 stays at 0; with 0 pages the result is 0.
            currentPage += ((!(button == ButtonNextPage)) ? (-1) : 1);
            currentPage = ((currentPage >= pageCount) ? (pageCount - 1) : currentPage);
            currentPage = ((currentPage >= 0) ? currentPage : 0);
            ShowPage();
        }

        private void ShowPage()
        {
            LabelTopic.SetText(Localizer.Get(LabelTopic.GetKey() + ".Page" + currentPage));
            TextHelp.SetText(Localizer.Get(TextHelp.GetKey() + ".Page" + currentPage));
            // The buttons are disabled at the ends, so Prev is off on page 0 and Next is off on
            // the last page.
            ButtonPrevPage.SetEnabled((currentPage - 1 >= 0));
            ButtonNextPage.SetEnabled((currentPage + 1 < pageCount));
        }
    }
}
