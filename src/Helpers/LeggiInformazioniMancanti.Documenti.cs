using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ObneLin.Helpers
{
    public static partial class LeggiInformazioniMancanti
    {
        /// <summary>
        /// True when the barber sells online (GestioneDocumenti's "+" opens the product list only
        /// then); false as well when the answer cannot be read.
        /// </summary>
        public static async Task<bool> LeggiEcommerceBarbiere(int idBarbiere)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://functions.example/api/LeggiEcommerceBarbiere";
                    client.DefaultRequestHeaders.Add("x-functions-key", await RecuperaKey(url));
                    var dic = new Dictionary<string, string>();
                    dic.Add("id_barbiere", idBarbiere.ToString());
                    var content = new StringContent(JsonConvert.SerializeObject(dic), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    return await response.Content.ReadAsStringAsync() == "True";
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
