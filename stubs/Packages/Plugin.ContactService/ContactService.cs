// Stand-in for Plugin.ContactService (not served here): the phone's contacts are read from contatos.json in the app
// data folder, an array of {"Name": …, "Email": …, "Numbers": ["…"]}; no file means no contacts.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Plugin.ContactService.Shared;

namespace Plugin.ContactService.Shared
{
    public class Contact
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public List<string> Numbers { get; set; } = new List<string>();
    }

    public interface IContactService
    {
        Task<IList<Contact>> GetContactListAsync();
    }
}

namespace Plugin.ContactService
{
    public static class CrossContactService
    {
        public static IContactService Current { get; } = new FileContactService();

        class FileContactService : IContactService
        {
            public async Task<IList<Contact>> GetContactListAsync()
            {
                var path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "contatos.json");
                if (!File.Exists(path))
                    return new List<Contact>();
                var contacts = JsonSerializer.Deserialize<List<Contact>>(await File.ReadAllTextAsync(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                return contacts ?? new List<Contact>();
            }
        }
    }
}
