/*
 * Drives the signed-in main bar through the menu to check the customer list window and the
 * owner-site QR window. These windows open as modals, so each test sets Ui.OnDialog before the
 * click that opens them. The handler then runs from Ui's timer while that click is still on the
 * stack. Afterwards it is cleared, so later modals fall back to Ui's default record-and-close.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZXing;

namespace PointManagement.Tests
{
    public class CustomerAndQrTests
    {
        /// <summary>
        /// Returns the current display position of the item whose first column is the phone number,
        /// and First throws if the number is missing, which fails the test.
        /// </summary>
        private static int Row(ListView list, string phone) =>
            list.Items.Cast<ListViewItem>().First(i => i.Text == phone).Index;

        // 목록을 열어 검사한 뒤 닫는다
        private static void WithCustomerList(Form2 main, Action<ListView> check)
        {
            // Returning false for any other modal leaves it to Ui's default handling. The handler
            // must close the customer window itself, otherwise the PerformClick below would stay
            // blocked in that window.
            Ui.OnDialog = f =>
            {
                if (!(f is CustomerPointManagementForm customers)) return false;
                Assert.True(Screen.PrimaryScreen.WorkingArea.Contains(customers.Bounds), $"화면 밖: {customers.Bounds}");
                check(Ui.Find<ListView>(customers, l => true));
                customers.Close();
                return true;
            };
            Ui.Click(main, "메뉴");
            ((Button)Ui.Field(Ui.Open<MenuForm>(), "btnCustomerPointManagement")).PerformClick();
            Ui.OnDialog = null;
        }

        [Fact]
        public void CustomerListShowsCustomersAndSortsByPoints() => Ui.Run(() =>
        {
            Form2 main = Ui.SignIn();
            bool checkedList = false;
            WithCustomerList(main, list =>
            {
                Assert.Equal("포인트", list.Columns[1].Text);
                ListViewItem noHistory = list.Items.Cast<ListViewItem>().First(i => i.Text == "01077778888");
                Assert.Equal(("12,000P", "내역 없음"), (noHistory.SubItems[1].Text, noHistory.SubItems[2].Text));

                // The first click on the points column puts 01012345678 before 01055550000 and the
                // second click reverses that, so repeated clicks must toggle the sort direction.
                Ui.Call(list, "OnColumnClick", new ColumnClickEventArgs(1));
                Assert.True(Row(list, "01012345678") < Row(list, "01055550000"));
                Ui.Call(list, "OnColumnClick", new ColumnClickEventArgs(1));
                Assert.True(Row(list, "01012345678") > Row(list, "01055550000"));
                checkedList = true;
            });
            Assert.True(checkedList);

            // The shop is switched to stamp mode directly on the server and the bar is refreshed.
            // The list must then relabel its column, and the customer that showed 12,000P must now
            // show 120개.
            Stub.Send("POST", "/api/set/earn-state", "{\"earn_state\":\"stamp\"}", (string)Ui.Field(main, "accessToken"));
            main.RefreshStatusInfo();
            WithCustomerList(main, list =>
            {
                Assert.Equal("스탬프", list.Columns[1].Text);
                Assert.Equal("120개", list.Items.Cast<ListViewItem>().First(i => i.Text == "01077778888").SubItems[1].Text);
            });
        });

        private static string Decode(Bitmap image) => new BarcodeReader().Decode(image)?.Text;

        [Fact]
        public void OwnerSiteQrLeadsToVisitPageAndSavesAsPng() => Ui.Run(() =>
        {
            Form2 main = Ui.SignIn();
            string token = (string)Ui.Field(main, "accessToken");
            string saved = Path.Combine(Path.GetTempPath(), "owner-site-qr.png");
            // Deleting first means the PNG read back below must have been written by this run;
            // File.Delete does nothing when the file is absent.
            File.Delete(saved);
            string shown = null;
            // Two modals arrive in turn: the QR window, and the file save dialog opened by its
            // save button. The save dialog is recognised by a file-name box whose default text
            // ends with QR코드. The saved-confirmation message box has no such box, so false lets Ui
            // record and close it.
            Ui.OnDialog = f =>
            {
                if (f.Text == "사장님 사이트 QR 코드")
                {
                    shown = Decode((Bitmap)Ui.Find<PictureBox>(f, p => true).Image);
                    Ui.Click(f, "QR 저장");
                    f.Close();
                    return true;
                }
                ComboBox fileName = Ui.Find<ComboBox>(f, c => c.Text.EndsWith("QR코드"));
                if (fileName == null) return false;
                Ui.Dialogs.Add(Ui.TextOf(f));
                fileName.Text = saved;
                Ui.Find<Button>(f, b => b.Text.Replace("&", "") == "Save").PerformClick();
                return true;
            };
            Ui.Click(Ui.Open<Form2>(), "메뉴");
            Ui.Click(Ui.Open<MenuForm>(), "사장님 사이트 QR");

            // The expected payload is the stub server's visit URL with the signed-in token
            // escaped, and both the on-screen code and the code decoded from the saved file must
            // equal it.
            string visit = Stub.Url + "/api/visit?access_token=" + Uri.EscapeDataString(token);
            Assert.Equal(visit, shown);
            using (var png = new Bitmap(saved)) Assert.Equal(visit, Decode(png));
            Assert.Contains(Ui.Dialogs, d => d.Contains("QR 코드가 저장되었습니다."));
        });
    }
}
