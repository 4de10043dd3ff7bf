using System.Threading.Tasks;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The members of UploadService that read App.
    /// </summary>
    public static partial class UploadService
    {
        public static Task SendNotes() => SendNotes(App.WebService);
    }
}
