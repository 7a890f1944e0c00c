// Replacement for the mail library's invalid-operation exception, part of the replacement written over MimeKit/MailKit.
using System;

namespace Aspose.Email
{
    public class AsposeInvalidOperationException : InvalidOperationException
    {
        public AsposeInvalidOperationException(string message) : base(message)
        {
        }
    }
}
