/*
 * Gathers one shop's settings into a single flat object: address and location, booking rules, mail
 * and notification switches, referral and birthday messages, billing identity and e-commerce
 * options. It holds no logic, so no property is checked against another.
 */
namespace ObneLin.Models
{
    public class BarbiereImpostazioni
    {
        public int ID { get; set; }
        
        public string Descrizione { get; set; }
        
        public string Indirizzo { get; set; }
        
        public string CAP { get; set; }
        
        public string Comune { get; set; }
        
        public string LogoIniziale { get; set; }
        
        /// <summary>
        /// These int counts have no range check here; zero or negative values are kept as given.
        /// </summary>
        public int NMinutiFasciaOraria { get; set; }
        
        /// <summary>
        /// Nothing here keeps NCreditiUtilizzati at or below NCrediti, so a caller comparing them
        /// must handle either order.
        /// </summary>
        public int NCrediti { get; set; }
        
        public int NCreditiUtilizzati { get; set; }
        
        public int NMinutiPreavviso { get; set; }

        public bool InviaMailNuovaPrenotazione { get; set; }
        
        public bool InviaMailDisdetta { get; set; }
        
        public bool VisualizzaListino { get; set; }
        
        public bool AutoVerifica { get; set; }
        
        /// <summary>
        /// TipoVerifica is a free string rather than an enum, so any text is accepted here.
        /// </summary>
        public string TipoVerifica { get; set; }
        
        public string GUID { get; set; }
        
        public bool NONVisualizzareInElenco { get; set; }
        
        /// <summary>
        /// Coordinates are decimal here but double in BarbiereInRicercaDaCliente, so moving a value
        /// between the two needs an explicit conversion.
        /// </summary>
        public decimal latitudine { get; set; }
        
        public decimal longitudine { get; set; }

        public bool NotificaNuovaPrenotazione { get; set; }
        
        public bool NotificaDisdetta { get; set; }

        public bool InviaMailReportGiornaliero { get; set; }
        
        public bool InviaMailReportSettimanale { get; set; }

        public bool NotificaReportGiornaliero { get; set; }
        
        public bool NotificaReportSettimanale { get; set; }

        public bool InviaMailReportMensile { get; set; }
        
        public bool NotificaReportMensile { get; set; }

        public bool PortaUnAmico { get; set; }
        
        public int PortaUnAmicoNSMS { get; set; }
        
        public string PortaUnAmicoTesto { get; set; }
        
        public string PortaUnAmicoFrequenza { get; set; }

        public string PayPalID { get; set; }

        public string MittenteSMS { get; set; }

        public bool BuonCompleanno { get; set; }

        public string BuonCompleannoTesto { get; set; }

        public bool SceltaPostazione { get; set; }

        public string Instagram { get; set; }

        public string Facebook { get; set; }

        public string Tipo { get; set; }

        /// <summary>
        /// The four detailed rating switches are independent bools; nothing here clears them when
        /// Rating is false.
        /// </summary>
        public bool Rating { get; set; }
        
        public bool RatingIgiene { get; set; }
        
        public bool RatingRispettoAppuntamenti { get; set; }
        
        public bool RatingDisponibilitaCortesia { get; set; }
        
        public bool RatingAttenzioneEsigenzeCliente { get; set; }

        public string NCellulare { get; set; }

        public string PinImpostazioni { get; set; }

        public bool PagamentoObbligatorio { get; set; }

        public string ReferralCode { get; set; }

        public string CodiceFiscale { get; set; }

        public string CodicePaese { get; set; }

        public string Denominazione { get; set; }

        public string Cognome { get; set; }

        public string Nome { get; set; }

        public string RegimeFiscale { get; set; }

        public string NumeroRea { get; set; }

        /// <summary>
        /// CapitaleSociale, SocioUnico and StatoLiquidazione are kept as strings, so they carry no
        /// numeric or yes/no typing and are passed on as given.
        /// </summary>
        public string CapitaleSociale { get; set; }

        public string SocioUnico { get; set; }

        public string StatoLiquidazione { get; set; }


        public string UfficioRea { get; set; }

        public string Provincia { get; set; }

        public string PartitaIVA { get; set; }

        //Campi E commerce
        public decimal SpeseTrasporto { get; set; }

        /// <summary>
        /// Nothing here relates this amount to SpeseTrasporto or to any order total; callers apply
        /// whatever rule uses them.
        /// </summary>
        public decimal NoSpeseTrasportoSuperato { get; set; }

        /// <summary>
        /// The payment switches are independent; nothing requires at least one to be true.
        /// </summary>
        public bool PayPal { get; set; }

        public bool CartaDiCredito { get; set; }

        public bool Bonifico { get; set; }

        public bool Contrassegno { get; set; }

        public string IBAN { get; set; }

        /// <summary>
        /// Stored as an int, so only whole-number rates can be held.
        /// </summary>
        public int AliquotaIVASpeseTrasporto { get; set; }


        public bool NotificaRegistrazioneCliente { get; set; }


        public bool RitiroInNegozio { get; set; }

    }
}
