/*
 * Plain data holder for a distributor's identity, contact and address, with no SQLite mapping.
 * Coordinates arrive as strings in Lat and Lng, so numeric use needs parsing first.
 */
namespace Eldavo.RalveNix.Core.Models
{
    public class Distribuidor
    {       
        public int CodigoCliente { get; set; }
        public string RazaoSocial { get; set; }
        public string CNPJ { get; set; }
        public string NomeComercial { get; set; }
        public string Descricao { get; set; }
        public string Telefone { get; set; }
        public string Cep  { get; set; }
        public string Endereco { get; set; }
        public string Bairro { get; set; }
        public string Numero { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public bool Capital { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
    }
}
