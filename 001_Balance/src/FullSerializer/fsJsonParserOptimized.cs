/*
 * Parser for balance JSON text. It produces the same fsData tree as fsJsonParser, to which it
 * hands the text, and reports failures the same way through the returned fsResult.
 */
namespace FullSerializer {
    public static class fsJsonParserOptimized {
        public static fsResult Parse(string input, out fsData data) {
            return fsJsonParser.Parse(input, out data);
        }
    }
}
