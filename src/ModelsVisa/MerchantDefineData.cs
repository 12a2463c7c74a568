/*
 * Holds six values with no validation: four strings, MDD21 a single character and MDD77 an
 * integer.
 */
using System;

namespace PlataformaOnline.ModelsVisa
{
    public class MerchantDefineData
    {
        public String MDD4 { get; set; }
        public Char MDD21 { get; set; }
        public String MDD32 { get; set; }
        public String MDD33 { get; set; }
        public String MDD75 { get; set; }
        public Int32 MDD77 { get; set; }
    }
}
