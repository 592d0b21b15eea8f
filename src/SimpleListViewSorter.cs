using System;
using System.Collections;
using System.Windows.Forms;

namespace PointManagement
{
    // 간단한 ListView 정렬 클래스
    public class SimpleListViewSorter : IComparer
    {
        private int columnToSort;
        private SortOrder orderOfSort;
        
        public SimpleListViewSorter()
        {
            columnToSort = 0;
            orderOfSort = SortOrder.None;
        }
        
        public int Compare(object x, object y)
        {
            ListViewItem itemX = (ListViewItem)x;
            ListViewItem itemY = (ListViewItem)y;
            
            int result = 0;
            
            // 금액 열과 날짜 열에 대한 특별 처리
            if (columnToSort == 1) {
                // 숫자를 기준으로 비교 (충전 금액)
                int value1 = ExtractNumber(itemX.SubItems[columnToSort].Text);
                int value2 = ExtractNumber(itemY.SubItems[columnToSort].Text);
                result = value1.CompareTo(value2);
            } else if (columnToSort == 2) {
                // 날짜 비교 (MM-dd HH:mm 형식)
                DateTime date1 = ExtractDate(itemX.SubItems[columnToSort].Text);
                DateTime date2 = ExtractDate(itemY.SubItems[columnToSort].Text);
                result = date1.CompareTo(date2);
            } else {
                // 기본 문자열 비교
                result = String.Compare(itemX.SubItems[columnToSort].Text, 
                                     itemY.SubItems[columnToSort].Text);
            }
            
            // Flipping the sign reverses the order; SortOrder.None sorts ascending.
            if (orderOfSort == SortOrder.Descending)
                return -result;
            else
                return result;
        }
        
        // 문자열에서 숫자 추출
        private int ExtractNumber(string text) {
            // "원" 문자 등 제거
            string numOnly = "";
            foreach (char c in text) {
                if (char.IsDigit(c)) {
                    numOnly += c;
                } else if (c == ',' && numOnly.Length > 0) {
                    // 천 단위 구분 기호는 건너뛰므로 "1,500원" 은 1500 이 된다
                    continue;
                } else if (numOnly.Length > 0) {
                    break; // 첫 번째 숫자 그룹만 사용
                }
            }
            
            int result;
            if (!int.TryParse(numOnly, out result)) {
                return 0;
            }
            
            return result;
        }
        
        // 문자열에서 날짜 추출 (MM-dd HH:mm 형식)
        private DateTime ExtractDate(string text) {
            // 빈 값이나 '내역 없음' 처리
            if (string.IsNullOrEmpty(text) || text == "내역 없음")
                return DateTime.MinValue;
            
            // 간단한 날짜 형식 파싱 (MM-dd)
            // 현재 년도를 사용하여 정렬 (정확하지 않을 수 있음)
            for (int i = 0; i <= text.Length - 5; i++) {
                if (i + 4 < text.Length && char.IsDigit(text[i]) && 
                    char.IsDigit(text[i+1]) && text[i+2] == '-' && 
                    char.IsDigit(text[i+3]) && char.IsDigit(text[i+4])) {
                    
                    try {
                        int month = int.Parse(text.Substring(i, 2));
                        int day = int.Parse(text.Substring(i+3, 2));
                        
                        // 뒤에 " HH:mm" 이 있으면 시각까지 넣어 같은 날의 내역도 순서대로 놓는다
                        DateTime time;
                        if (i + 11 <= text.Length && DateTime.TryParseExact(text.Substring(i + 6, 5), "HH:mm", null, System.Globalization.DateTimeStyles.None, out time))
                            return new DateTime(DateTime.Now.Year, month, day, time.Hour, time.Minute, 0);
                        
                        // 현재 년도 사용 (정확하지 않지만 기본 정렬 가능)
                        return new DateTime(DateTime.Now.Year, month, day);
                    } catch {
                        // An invalid date like 13-40 makes the constructor throw, and the scan
                        // moves on to the next position.
                        continue;
                    }
                }
            }
            
            return DateTime.MinValue;
        }
        
        public int SortColumn
        {
            set { columnToSort = value; }
            get { return columnToSort; }
        }
        
        public SortOrder Order
        {
            set { orderOfSort = value; }
            get { return orderOfSort; }
        }
    }
}
