// Stand-in for the maker's framework (VallaLio.Seed.CodeTable): an item of a code table.
namespace VallaLio.Seed.CodeTable
{
    public class CodeItem
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
