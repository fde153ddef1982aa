/*
 * Starts the application: the adjuster is built around the window without being kept, and then the
 * window runs the message loop.
 */
using System;
using System.Windows.Forms;

namespace BRIVETEC
{
    internal static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// 画面を生成し、調整処理クラスに渡してから画面を実行する
        /// </summary>
        [STAThread]
        static void Main()
        {
            CustomerForm form = new CustomerForm();
            new OpticalWindowAdjuster(form);
            Application.Run(form);
        }
    }
}
