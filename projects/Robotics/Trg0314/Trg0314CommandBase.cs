/*
 * Builds the text of a trigger-module command from a module name, a separator name, a command name
 * and an optional parameter, and turns that text into ASCII bytes for sending. Derived classes set
 * the three parts and the parameter through protected setters. The parameter constructor stores
 * the value only when the overridable IsValid accepts it; otherwise it traces an error and leaves
 * Parameter null. GetWholeCommand_bytes builds on GetWholeCommand_str with the line ending turned
 * on.
 */
using System;
using System.Text;
using Trg0314.Enumerations;
using System.Diagnostics;

namespace Trg0314
{
    public abstract class Trg0314CommandBase
    {
        /// <summary>トリガーモジュールを指定します。</summary>
        public virtual Trg0314Module Module { get; protected set; }

        /// <summary>一連のコマンドのはじめにつく区切り文字を得たり指定したりします。</summary>
        public virtual Trg0314Separator Separator { get; protected set; }

        /// <summary>モジュールに与えるコマンドを指定します。</summary>
        public virtual Trg0314Command Command { get; protected set; }

        /// <summary>コマンドと組み合わせて使うパラメータを指定します。</summary>
        public object Parameter
        {        
            get{ return this._Parameter; }                 
            protected set{ this._Parameter = value; }
        }

        private object _Parameter = null;
         
        /// <summary>コマンド全体をstring型で得ます。endOfMessage が true の場合は改行記号をつけるので、Socket送信したりRS-232C送信するときにはそのままでは使えません。</summary>
        /// <returns>コマンド全体をstring型で得ます。</returns>
        public string GetWholeCommand_str(Boolean endOfMessage)
        {
            string ret;
            // The line ending is added only when asked for, and the byte form always asks for it.
            string end = endOfMessage ? "\r\n" : string.Empty;

            // A null parameter also drops the space. For example, names "A", ":" and "B" give
            // "A:B", while a parameter of 5 gives "A:B 5".
            if (Parameter == null)
            {
                ret = string.Format("{0}{1}{2}{3}", Module.Name, Separator.Name, Command.Name, end);
            }
            else 
            {
                ret = string.Format("{0}{1}{2} {3}{4}", Module.Name, Separator.Name, Command.Name, Parameter.ToString(), end);
            }

            return ret;
        }

        /// <summary>コマンド全体をbyte[]型で得ます。Socket送信時やRS-232C送信時に使えます。</summary>
        /// <returns>コマンド全体をbyte[]型で得ます。</returns>
        public byte[] GetWholeCommand_bytes()
        {
            // ASCII encoding turns any non-ASCII character in the names or the parameter into a
            // question mark.
            return System.Text.Encoding.ASCII.GetBytes(this.GetWholeCommand_str(true));
        }

        /// <summary>パラメータがない場合のコマンドのみをstring型で得ます。パラメータがあってもなかったとして処理します。</summary>
        /// <returns>パラメータがない場合のコマンドのみをstring型で得ます。</returns>
        public string GetComplexCommand_str()
        {
            // Ignores Parameter, so it gives the same text whether or not a parameter is set,
            // which is why the error trace uses it.
            return string.Format("{0}{1}{2}", Module.Name, Separator.Name, Command.Name);
        }

        /// <summary>
        /// コンストラクタ(なし)
        /// </summary>
        /// <remarks>
        /// 継承したクラスの場合ならば適切なデフォルトのパラメータを登録するようにしてください
        /// </remarks>
        public Trg0314CommandBase()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parameter">コマンドに続くパラメータ</param>
        /// <remarks>
        /// パラメータが無効な場合は保存せずにエラーをトレース出力します
        /// </remarks>
        public Trg0314CommandBase(object parameter)
        {
            // A rejected parameter leaves Parameter at its null default, so the built command then
            // has no parameter part.
            if (this.IsValid(parameter))
            {
                this.Parameter = parameter;
            }
            else
            {
                Trace.TraceError("Trg0314Command: not valid parameter ({0}) for the command ({1})", parameter, this.GetComplexCommand_str());
            }
        }

        /// <summary>
        /// パラメータの値が有効かどうか
        /// </summary>
        /// <param name="parameter">判定するパラメータ</param>
        /// <returns>有効なのなら true を 無効なら falseを返す</returns>
        /// <remarks>
        /// 継承先のクラスで機能を実装してください
        /// </remarks>
        protected virtual bool IsValid(object parameter)
        {
            // The base accepts every value, including null.
            return true;
        }

    }
}
