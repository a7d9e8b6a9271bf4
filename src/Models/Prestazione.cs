/*
 * Describes a Prestazione as a bindable object with identity, price fields, duration in NMinuti,
 * group, package and deposit data, lists of IDs in Postazioni and Righe, and flags that choose
 * which price layout a view shows. Six properties notify on set: NMinuti, Attivo, ColoreTesto,
 * ID_PostazionePerRiga, NGruppo and Obbligatorio. Every other property is a plain auto-property
 * whose later changes a bound view does not see.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel;
using Xamarin.Forms;
using System.Diagnostics;

namespace ObneLin.Models
{
    [DebuggerDisplay("{Descrizione, nq}")]
    public class Prestazione : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public decimal Prezzo { get; set; }
        
        /// <summary>
        /// NMinuti notifies on each set, including repeats of the same value, so views that depend
        /// on the duration refresh at once.
        /// </summary>
        private int nminuti { get; set; }
        public int NMinuti
        {
            get { return nminuti; }
            set { nminuti = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NMinuti")); }
        }


        public string Colore { get; set; }

        public string Immagine { get; set; }
        public int ID_Immagine { get; set; }

        public string DescrizioneLunga { get; set; }
        public int NProg { get; set; }

        /// <summary>
        /// When unset, DataUltimaPrenotazione holds default(DateTimeOffset), the minimum date at
        /// offset zero, not null.
        /// </summary>
        public DateTimeOffset DataUltimaPrenotazione { get; set; }
        public int Numero { get; set; }
        public decimal PrezzoMax { get; set; }
        public bool NonPrenotabile { get; set; }
        public int ID_GruppoPrestazione { get; set; }
        public string Gruppo { get; set; }
        private bool attivo { get; set; }
        public bool Attivo { get { return attivo; }
            set { attivo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Attivo")); }
        }
        public bool ConFoto{ get; set; }

        /// <summary>
        /// Postazioni and Righe have no initializer and stay null until assigned, so callers must
        /// check them before iterating or adding.
        /// </summary>
        public List<int> Postazioni { get; set; }

        private Color coloreTesto { get; set; }
        public Color ColoreTesto
        {
            get { return coloreTesto; }
            set { coloreTesto = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreTesto")); }
        }

        public bool Pacchetto { get; set; }

        public List<int> Righe { get; set; }

        private int id_postazionePerRiga { get; set; }
        public int ID_PostazionePerRiga
        {
            get { return id_postazionePerRiga; }
            set
            {
                id_postazionePerRiga = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ID_PostazionePerRiga"));
            }
        }


        public bool ChiediPerOgniRigaPostazione { get; set; }


        public decimal Caparra { get; set; }
        public int ID_PrestazionePacchetto { get; set; }
        public string TipoPrezzo { get; set; }


        /// <summary>
        /// The three IsVisiblePrezzo flags are independent booleans. Nothing here keeps exactly one
        /// of them true, and none of them notify, so they take effect only if set before the view
        /// binds.
        /// </summary>
        public bool IsVisiblePrezzoFisso { get; set; }
        public bool IsVisiblePrezzoIntervallo { get; set; }
        public bool IsVisiblePrezzoApartireDa { get; set; }

        public int NProgMultiSelezione { get; set; }

        private int nGruppo { get; set; }
        /// <summary>
        /// NGruppo starts at 0 and notifies, unlike ID_GruppoPrestazione and Gruppo, which stay
        /// fixed once bound.
        /// </summary>
        public int NGruppo { get {
                return nGruppo;
            }
            set { nGruppo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NGruppo"));
            } }

        private bool obbligatorio { get; set; }
        public bool Obbligatorio
        {
            get { return obbligatorio; }
            set
            {
                obbligatorio = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Obbligatorio"));
            }
        }

        public string TipoBTA { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
