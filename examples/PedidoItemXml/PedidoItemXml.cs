/*
 * Builds two PedidoItem order lines, serializes the list to XML with XmlSerializer and prints it.
 * It then deserializes that same text and prints each line's fields, so the output shows which
 * values survive the round trip. The second item passes null for both arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MobComDataTransfer;

namespace PedidoItemXml
{
    /// <summary>Two order lines carried as XML with XmlSerializer and read back.</summary>
    public static class Program
    {
        public static int Main()
        {
            var itens = new List<PedidoItem>
            {
                new PedidoItem("7891000100103", "2", 0, new[] { 3, 7 }, "sem cebola", "X-BURGUER", 4, new[] { "com queijo" }, 18.90m, 17.50m, false, 1020, "UN", true),
                new PedidoItem("7891000200200", "1", 1, null, "", "SUCO DE LARANJA", 4, null, 7.00m, 6.50m, true, 2040, "LT", false),
            };
            var xs = new XmlSerializer(typeof(List<PedidoItem>));
            var sw = new StringWriter();
            xs.Serialize(sw, itens);
            Console.WriteLine(sw);
            // Reads back from the printed text itself, not from the in-memory list.
            var lidos = (List<PedidoItem>)xs.Deserialize(new StringReader(sw.ToString()));
            // obs and Filtrocomsem print as empty when null, so an item built without them does
            // not throw here.
            foreach (var i in lidos)
                Console.WriteLine("{0} {1} qtde={2} preco={3} web={4} mesa={5} prod={6} {7} obs=[{8}] obsAdd='{9}' filtro=[{10}] aux={11} emb={12} montagem={13}",
                    i.codBarra, i.descricao, i.qtde, i.PrecoVenda, i.PrecoWeb, i.LugarMesa, i.CodProd, i.unidade,
                    i.obs == null ? "" : string.Join(",", i.obs), i.obsAdd, i.Filtrocomsem == null ? "" : string.Join(",", i.Filtrocomsem),
                    i.ProdAux, i.Embalagem, i.idMontagem);
            return 0;
        }
    }
}
