/*
 * Event arguments that carry the IAsyncResult of a completed asynchronous operation to its
 * handlers; the result can also be replaced after construction.
 */
using System;
using Microsoft.Xna.Framework;

#region Using Statements
#endregion

namespace CYLATO
{
    internal class OperationCompletedEventArgs : EventArgs
    {
        private IAsyncResult asyncResult;

        public IAsyncResult AsyncResult
        {
            get { return asyncResult; }
            set { asyncResult = value; }
        }

        public OperationCompletedEventArgs(IAsyncResult asyncResult)
        {
            this.asyncResult = asyncResult;
        }


    }
}
