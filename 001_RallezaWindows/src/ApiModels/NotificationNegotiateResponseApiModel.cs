/*
 * Returns a URL together with the date at which it expires.
 */
using System;

namespace Ralleza.Windows.ApiModels
{
    public class NotificationNegotiateResponseApiModel
    {
        public string Url { get; set; }

        public DateTime ExpirationDate { get; set; }
    }
}
