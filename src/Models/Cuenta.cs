/*
 * Defines flat data shapes for account rows at four levels of detail: Cuenta, CuentaCaja,
 * CuentaDetalle and CuentaPagada. None of them loads or saves data; callers fill the
 * auto-properties and read them back. Codes are mostly nullable ints, dates are plain strings that
 * are never parsed here, and unset decimal fields read as 0. Cuenta is the only type with logic:
 * CUENTA_INTERES is computed from four of its own fields, while every other total in these classes
 * is stored exactly as the caller sets it.
 */
using System.Web;

namespace PlataformaOnline.Models
{
    //GESTION DE CUENTA
    public class Cuenta
    {
        /// <summary>
        /// Nullable, so a row with no code is kept as null rather than being confused with code 0.
        /// </summary>
        public int? CUENTA_N_CODIGO { get; set; }
        public int? CONTRI_N_CONSIS { get; set; }
        public string CONTRI_T_NOMCOM { get; set; }
        public string DIRECC_T_DESDIR { get; set; }
        public int? CUEORI_N_CODIGO { get; set; }
        public string CUEORI_T_DESORI { get; set; }
        public string CUEORI_T_DESGEN { get; set; }
        public string DETALLE { get; set; }
        public string CUEORI_T_DESESP { get; set; }
        public string CUEORI_T_TIPORI { get; set; }
        public string CUEORI_T_TITULO { get; set; }
        /// <summary>
        /// These codes are nullable and nothing here checks them, so any of them may be missing on
        /// a given row.
        /// </summary>
        public int? PREHIS_N_CODIGO { get; set; }
        public int? PREDIO_N_CODIGO { get; set; }
        public string PREPAR_T_DESPAR { get; set; }
        public int? PREDIO_N_RECIBO { get; set; }
        public string DIRPRE { get; set; }
        public int? ANOFIS_N_CODIGO { get; set; }
        /// <summary>
        /// The period is kept as text and sits beside the numeric ANOFIS_N_CODIGO; the class does
        /// not check that the two agree.
        /// </summary>
        public string CUENTA_T_PERIOD { get; set; }
        public int? TRIMUN_N_CODIGO { get; set; }
        public string TRIMUN_T_NOMTRI { get; set; }
        public string TRIMUN_T_ABRTRI { get; set; }
        public string TRIMUN_T_ABRGRU { get; set; }
        public string TRIMUN_T_NOMGRU { get; set; }
        /// <summary>
        /// These dates are strings, so any ordering or comparison a caller does is done on text, in
        /// whatever format the source supplied.
        /// </summary>
        public string CUENTA_T_FECEMI { get; set; }
        public string CUENTA_T_FECVEN { get; set; }
        public string CUENTA_T_FECPAG { get; set; }
        public string CUENTA_T_FECACT { get; set; }
        public string PERIODO { get; set; }

        //DETALLE INSOLUTO
        public decimal CUENTA_D_INSNET { get; set; }
        public decimal CUENTA_D_EMINET { get; set; }
        public decimal CUENTA_D_INSOLU { get; set; }
        public decimal CUENTA_D_EMISIO { get; set; }
        public decimal CUENTA_D_REAJUS { get; set; }
        public decimal CUENTA_D_ACUMUL { get; set; }
        public decimal CUENTA_D_INTERE { get; set; }
        public decimal CUENTA_D_OTROS { get; set; }
        /// <summary>
        /// Read-only and recomputed on every read, so it always reflects the current values of the
        /// four fields it sums and cannot be set directly.
        /// </summary>
        public decimal CUENTA_INTERES
        {
            get
            {
                // Only these four fields are added; CUENTA_D_INSOLU, CUENTA_D_EMISIO and
                // CUENTA_D_DESCUE are left out. For example, 10.50 + 2.00 + 1.25 + 0.25 gives
                // 14.00.
                return CUENTA_D_INTERE + CUENTA_D_REAJUS + CUENTA_D_ACUMUL + CUENTA_D_OTROS;
            }
        }
        public decimal CUENTA_D_DESCUE { get; set; }
        /// <summary>
        /// Stored as assigned, not derived from the amounts above, so it can differ from their sum
        /// if the caller sets it that way.
        /// </summary>
        public decimal CUENTA_D_TOTAL { get; set; }

        //DESDOBLE INSOLUTO
        public decimal CUEDET_D_INSOLU { get; set; }
        public decimal CUEDET_D_EMISIO { get; set; }
        public decimal CUEDET_D_REAJUS { get; set; }
        public decimal CUEDET_D_INTACU { get; set; }
        public decimal CUEDET_D_INTERE { get; set; }
        public decimal CUEDET_D_OTROS { get; set; }
        public decimal CUEDET_D_DESCUE { get; set; }
        public string CUEDET_T_FECPAG { get; set; }
        /// <summary>
        /// Operation number and status codes are nullable; a row with none of them set carries
        /// null, not 0.
        /// </summary>
        public int? NUM_OPERAC { get; set; }
        public int? CUEEST_N_CODIGO { get; set; }
        public int? CUMOES_N_CODIGO { get; set; }
        public string CUEEST_T_DESCUE { get; set; }
        public string CUMOES_T_DESMOT { get; set; }

        /// <summary>
        /// The code and its text are separate properties, and nothing here keeps them consistent
        /// with each other.
        /// </summary>
        public int? CUESIT_N_CODIGO { get; set; }
        public string CUESIT_T_DESSIT { get; set; }


        //AMNISTIA
        public decimal AMNIST_D_INSOLU { get; set; }
        public decimal AMNIST_D_EMISIO { get; set; }
        public decimal AMNIST_D_INTERE { get; set; }
        public decimal AMNIST_D_REAJUS { get; set; }
        public decimal AMNIST_D_ACUMUL { get; set; }
        public decimal AMNIST_D_OTROS { get; set; }
        /// <summary>
        /// Set by the caller like the other totals; the class never adds up the five AMNIST_D_
        /// amounts above it.
        /// </summary>
        public decimal AMNIST_D_TOTAL { get; set; }

        public string M { get; set; }
        /// <summary>
        /// Separate from CUENTA_D_TOTAL and CUENTA_INTERES; no member of this class computes it.
        /// </summary>
        public decimal CUENTA_TOTAL { get; set; }

        //DESCUENTOS
        public decimal CUENTA_D_DESINS { get; set; }
        public decimal CUENTA_D_DESEMI { get; set; }
        public decimal CUENTA_D_DESINT { get; set; }
        public decimal CUENTA_D_DESREA { get; set; }
        public decimal CUENTA_D_DESACU { get; set; }
        public decimal CUENTA_D_DESOTR { get; set; }
        /// <summary>
        /// TOTAL_DESCUENTO and TOTAL_PAGAR are both plain stored values; the class neither adds up
        /// the discount fields nor subtracts them from any total.
        /// </summary>
        public decimal TOTAL_DESCUENTO { get; set; }
        public decimal TOTAL_PAGAR { get; set; }
        public int? DESMAS_N_CODIGO { get; set; }

        /// <summary>
        /// Kept as a string with no format checks.
        /// </summary>
        public string CONTRI_T_COACTIVO { get; set; }

    }
    /// <summary>
    /// A smaller shape for account rows that keeps only codes, period, tax name and a few amounts.
    /// </summary>
    public class CuentaCaja
    {
        /// <summary>
        /// Unlike the nullable int code in Cuenta, this code is a string, so moving a value between
        /// the two types needs a conversion.
        /// </summary>
        public string CUENTA_T_CODIGO { get; set; }
        public int? PREDIO_N_CODIGO { get; set; }
        public int? ANOFIS_N_CODIGO { get; set; }
        public string CUENTA_T_PERIOD { get; set; }
        public int? TRIMUN_N_CODIGO { get; set; }
        public string TRIMUN_T_NOMTRI { get; set; }
        public decimal CUENTA_D_INSOLU { get; set; }
        public decimal CUENTA_D_EMISIO { get; set; }
        /// <summary>
        /// A settable field here, while in Cuenta the property of the same name is read-only and
        /// computed, so a caller copying across must supply the value itself.
        /// </summary>
        public decimal CUENTA_INTERES { get; set; }
        public decimal CUENTA_TOTAL { get; set; }
        public decimal TOTAL_PAGAR { get; set; }
        public decimal TOTAL_DESCUENTO { get; set; }
    }
    /// <summary>
    /// Detail rows keyed by account and TASA_N_CODIGO, with their own amounts, discount fields and
    /// status codes.
    /// </summary>
    public class CuentaDetalle
    {
        public int? CUENTA_N_CODIGO { get; set; }
        public int? TASA_N_CODIGO { get; set; }
        public int? CUESIT_N_CODIGO { get; set; }
        public decimal CUEDET_D_INSOLU { get; set; }
        public decimal CUEDET_D_EMISIO { get; set; }
        public decimal CUEDET_D_REAJUS { get; set; }
        public decimal CUEDET_D_INTACU { get; set; }
        public decimal CUEDET_D_INTERE { get; set; }
        public decimal CUEDET_D_OTROS { get; set; }
        public decimal CUEDET_D_DESCUE { get; set; }
        /// <summary>
        /// Stored as assigned; the other CUEDET_D_ amounts in this class are not summed into it.
        /// </summary>
        public decimal CUEDET_D_TOTAL { get; set; }
        public decimal CUEDET_D_PREUNI { get; set; }
        /// <summary>
        /// Declared as decimal here but as int in CuentaPagada, so moving a value from this type
        /// into that one needs an explicit conversion.
        /// </summary>
        public decimal CUEDET_N_CANTSA { get; set; }
        public decimal CUENTA_D_DESINS { get; set; }
        public decimal CUENTA_D_DESEMI { get; set; }
        public decimal CUENTA_D_DESINT { get; set; }
        public decimal CUENTA_D_DESREA { get; set; }
        public string CUEDET_T_OBSCTA { get; set; }
        /// <summary>
        /// Payment time is kept as free text, separate from any date field.
        /// </summary>
        public string CUEDET_T_HORPAG { get; set; }
        public decimal CUENTA_D_DESACU { get; set; }
        public decimal CUENTA_D_DESOTR { get; set; }
        public int? DESMAS_N_CODIGO { get; set; }
        public int? CUEEST_N_CODIGO { get; set; }
        public int? CUMOES_N_CODIGO { get; set; }
    }
    /// <summary>
    /// Flattened record of a paid item that mixes person, address, tax, payment and user data in
    /// one row.
    /// </summary>
    public class CuentaPagada
    {
        /// <summary>
        /// Plain ints rather than nullables, so unset codes in this type read as 0, unlike the
        /// nullable codes in the other three classes.
        /// </summary>
        public int CONTRI_N_CONSIS { get; set; }
        public string CONTRI_T_NOMCOM { get; set; }
        public string DIRECC_T_DIRCON { get; set; }
        public int PREDIO_N_CODIGO { get; set; }
        public string DIRECC_T_DIRPRE { get; set; }
        public string TRIMUN_T_NOMTRI { get; set; }
        public int ANOFIS_N_CODIGO { get; set; }
        public string CUENTA_T_PERIOD { get; set; }
        public string PAGO_T_NUMCOM { get; set; }
        public decimal CUEDET_D_INSOLU { get; set; }
        public decimal CUEDET_D_EMISIO { get; set; }
        public decimal CUEDET_D_REAJUS { get; set; }
        public decimal CUEDET_D_INTACU { get; set; }
        public decimal CUEDET_D_INTERE { get; set; }
        public decimal CUEDET_D_OTROS { get; set; }
        public decimal CUEDET_D_DESCUE { get; set; }
        public decimal CUEDET_D_TOTAL { get; set; }
        public int USUARI_N_CODIGO { get; set; }
        public string USUARI_T_CODUSU { get; set; }
        /// <summary>
        /// Date and time are kept in two separate strings, both here and in the PAGO_T_ pair below.
        /// </summary>
        public string CUEDET_T_FECPAG { get; set; }
        public string CUEDET_T_HORPAG { get; set; }
        public int PREHIS_N_CODIGO { get; set; }
        public string TRIMUN_T_NOMGRU { get; set; }
        public string TRIMUN_T_ABRGRU { get; set; }
        public int PAGO_N_NUMOPE { get; set; }
        public string TASA_T_DESTAS { get; set; }
        public int ccodser { get; set; }
        public decimal CUEDET_D_PREUNI { get; set; }
        /// <summary>
        /// An int quantity; a fractional value coming from CuentaDetalle's decimal field cannot be
        /// held exactly here.
        /// </summary>
        public int CUEDET_N_CANTSA { get; set; }
        public string PAGO_T_OBSERV { get; set; }
        public string PAGO_T_FECPAG { get; set; }
        public string PAGO_T_HORPAG { get; set; }
        public string PAGO_T_NUMDOC { get; set; }
    }
}
