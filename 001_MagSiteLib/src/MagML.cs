namespace MagSiteLib {
    public class MagML {
        public const string RendererName= "MagML Renderer 0.01 (MagSite1 0.73)";
        public string RenderedBody;
        public bool EncountedError;
        public System.Collections.ArrayList Categories;
        /// <summary>
        /// Runs the source through the tokenizer, then the parser, then the XHTML generator built
        /// on the parser's tree, and copies the generator's body, error flag and categories into
        /// the public fields, replacing the results of any earlier call.
        /// </summary>
        public void Compile(string src,MagAttachedFileInformations attahedFileInfomations,bool modulafMode,bool preview){
            MagTokenizer tokenizer= new MagTokenizer(src);
            MagParser parser=
                new MagParser(tokenizer);
            MagXHTMLGenerator generator= new MagXHTMLGenerator(parser.MagTree,
                attahedFileInfomations,modulafMode,preview);
            this.RenderedBody = generator.XhtmlFragmentString;
            this.EncountedError=generator.EncountedError;
            this.Categories=generator.Categories;
        }
        /// <summary>
        /// Same as the four-argument overload, with preview fixed to false.
        /// </summary>
        public void Compile(string src,MagAttachedFileInformations attahedFileInfomations,bool modulafMode){
            this.Compile(src,attahedFileInfomations,modulafMode,false);
        }
    }
}
