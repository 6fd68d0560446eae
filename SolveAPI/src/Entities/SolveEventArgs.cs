/*
 * Carries the outcome of a troubleshooter run to an ExecuteTroubleshooterCompletedEventHandler: an
 * integer result code taken from the static constants below, a message string and a PostRunOptions
 * list of TroubleshooterEntity items.
 */
using System;
using System.Collections.Generic;
using SolveAPI;

namespace SolveAPI.Entities
{
    public class SolveEventArgs:EventArgs
    {
        public static int SOLVE_SUCESS = 0;

        public static int SOLVE_LOAD_CATEGORY_FILE_FAILURE = 1;

        public static int SOLVE_SD_NO_SONY_ADVISORS = 2;

        public static int SOLVE_WEB_NO_INTERNET = 3;

        public static int SOLVE_WEB_HASE_DOWNLOADED = 4;

        public static int SOLVE_WEB_SPACE_NOT_ENOUGH = 5;

        public static int SOLVE_WEB_FAILURE_TRY_LATER = 6;

        public static int SOLVE_WEB_ON_A_PAY_CONNECTION = 7;

        public static int SOLVE_WEB_POWER_NOT_PLUGIN = 11;

        public static int SOLVE_WEB_USER_CANCEL = 13;

        /// <summary>
        /// Codes are not in declaration order: this one is 8, while 11, 12 and 13 appear elsewhere,
        /// so match on value, never on position.
        /// </summary>
        public static int SOLVE_SUCESS_SHOW_MESSAGE = 8;

        public static int SOLVE_NEED_UAC_OPENNED = 12;

        /// <summary>
        /// A fresh instance reports success, with an empty message and an empty, non-null list.
        /// </summary>
        public SolveEventArgs()
        {
            this.PostRunOptions = new List<TroubleshooterEntity>();
            this.MessageToShow = String.Empty;
            this.SolveResult = SOLVE_SUCESS;
        }

        public List<TroubleshooterEntity> PostRunOptions
        {
            get;
            set;
        }

        public string MessageToShow
        {
            get;
            set;
        }
        public int SolveResult
        {
            get;
            set;
        }
    }
}
