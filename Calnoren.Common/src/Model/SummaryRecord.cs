/*
 * Keeps running counts per class description, each with its share of the counted total.
 * SingleClassRecord raises a change only for Amount. SummaryRecord hooks every record it creates
 * or receives through RecordsList and re-raises those Amount changes as a RecordsList change.
 * AddSingleRecordResult finds or creates a record under a lock, updates it and rewrites every
 * percentage. Reset zeroes counts in place and Clear drops the records; both restart StartTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Calnoren.Common.Model
{
    public class SingleClassRecord : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int amount = 0;

        /// <summary>
        /// 计入统计
        /// </summary>
        public bool IsStatistic { get; set; } = true;

        /// <summary>
        /// 类别编号
        /// </summary>
        public int SeqNum { get; set; }

        /// <summary>
        /// 类型描述
        /// </summary>
        public string ClassDesc { get; set; }

        /// <summary>
        /// 缺陷数量
        /// </summary>
        public int Amount
        {
            get => amount;
            set
            {
                // Writing the same value raises nothing, so adding num 0 to a record produces no
                // Amount event.
                if (amount != value)
                {
                    amount = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Amount)));
                }
            }
        }

        /// <summary>
        /// 占比
        /// </summary>
        public string PercentStr { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Color? displayColor = null;
        public Color? DisplayColor
        {
            get => displayColor;
            set => displayColor = value;
        }
    }

    public class SummaryRecord : INotifyPropertyChanged
    {
        /// <summary>
        /// Held only by AddSingleRecordResult; Reset and Clear do not take it.
        /// </summary>
        private object _recordLock = new object();

        private DateTime? startTime = null;
        public DateTime? StartTime
        {
            get => startTime;
            set
            {
                if (startTime != value)
                {
                    startTime = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StartTime)));
                }
            }
        }

        private List<SingleClassRecord> recordsList = new List<SingleClassRecord>();
        public List<SingleClassRecord> RecordsList
        {
            get => recordsList;
            // When a different list is assigned, each of its records is hooked before the change
            // is announced; assigning the current instance again does nothing.
            set
            {
                if (recordsList != value)
                {
                    recordsList = value;
                    recordsList.ForEach(d => d.PropertyChanged += Defect_PropertyChanged);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RecordsList)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Example: counted A=3, counted B=1, uncounted C=5. Adding num 1 to A makes A 4 and the
        /// sum 5, so A gets '80.00%', B '20.00%' and C '不计入'. PadLeft(5) only pads short values: 5%
        /// becomes '5.00', then '05.00%', while 100% stays '100.00%'.
        /// </summary>
        public void AddSingleRecordResult(string classDesc, bool isStatistic, Color? displayColor, int displaySeq = 10, int num = 1)
        {
            lock (_recordLock)
            {
                // Lookup is by exact ClassDesc; the first match wins.
                SingleClassRecord selItem = RecordsList.FirstOrDefault(u => u.ClassDesc == classDesc);

                if (selItem == null)
                {
                    // A new record starts at 0 and is hooked before it joins the list, so the
                    // Amount increase below already raises a RecordsList change.
                    selItem = new SingleClassRecord() { ClassDesc = classDesc, Amount = 0 };
                    selItem.PropertyChanged += Defect_PropertyChanged;
                    RecordsList.Add(selItem);
                }
                // These are overwritten on each call, so the latest call decides color, counting
                // and order for an existing class.
                selItem.DisplayColor = displayColor;
                selItem.IsStatistic = isStatistic;
                selItem.SeqNum = displaySeq;
                selItem.Amount += num;
                // Runs inside the lock, so no other add changes the list meanwhile. The Amount
                // event has fired already, so RecordsList is announced again below, once the
                // percentages are new.
                int sumAmount = RecordsList.Where(u => u.IsStatistic).Sum(u => u.Amount);
                // A zero sum, as when every counted record is at 0, skips the division and shows
                // counted records as '00.00%'.
                if (sumAmount == 0)
                {
                    RecordsList.ForEach(u =>
                    {
                        if (u.IsStatistic)
                        {
                            u.PercentStr = "00.00%";
                        }
                        else
                        {
                            u.PercentStr = "不计入";
                        }
                    });
                }
                else
                {
                    RecordsList.ForEach(u =>
                    {
                        if (u.IsStatistic)
                        {
                            u.PercentStr = (u.Amount * 100.00 / sumAmount).ToString("f2").PadLeft(5, '0') + "%";
                        }
                        else
                        {
                            u.PercentStr = "不计入";
                        }
                    });
                }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RecordsList)));
        }

        /// <summary>
        /// Only Amount changes are forwarded; other property names are ignored.
        /// </summary>
        private void Defect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Amount")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RecordsList)));
            }
        }

        /// <summary>
        /// Zeroes amounts without removing records, so each record that was nonzero raises a
        /// RecordsList change through its hook; percentages are reset after that.
        /// </summary>
        public void Reset()
        {

            StartTime = DateTime.Now;
            RecordsList.ForEach(u =>
            {
                u.Amount = 0;
                if (u.IsStatistic)
                {
                    u.PercentStr = "00.00%";
                }
                else
                {
                    u.PercentStr = "不计入";
                }
            });
        }

        /// <summary>
        /// List.Clear raises no event, so StartTime's change is the only notification from this
        /// method.
        /// </summary>
        public void Clear()
        {

            StartTime = DateTime.Now;
            RecordsList.Clear();
        }
    }
}
