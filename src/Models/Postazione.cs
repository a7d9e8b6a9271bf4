/*
 * Defines two bindable records for Xamarin.Forms views. Postazione carries fixed data plus display
 * state such as colors, opacity, visibility flags, a photo and a counter. PostazionePrestazione
 * links a Postazione ID to a Prestazione ID and has an Attivo flag. Only the properties with
 * private backing members raise PropertyChanged when set. The rest are plain auto-properties, so a
 * bound view does not see changes made to them after binding.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel;
using Xamarin.Forms;
using System.Diagnostics;

namespace ObneLin.Models
{
    /// <summary>
    /// The debugger shows each instance by its Descrizione, without quotes (nq).
    /// </summary>
    [DebuggerDisplay("{Descrizione, nq}")]
    public class Postazione : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string Colore { get; set; }
        public string Orario { get; set; }
        public int NProg { get; set; }
        public bool NonVisualizzareInAgenda { get; set; }
        
        /// <summary>
        /// Backing members here are private auto-properties rather than fields, and the public
        /// wrapper is the only path that notifies listeners.
        /// </summary>
        private Color coloreDescrizione { get; set; }
        public Color ColoreDescrizione
        {
            get { return coloreDescrizione; }
            set
            {
                // The event fires on every set, even when the new value equals the old one, and
                // the ?. skips the call when nothing has subscribed.
                coloreDescrizione = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreDescrizione"));
            }
        }

        private Color coloreSfera { get; set; }
        public Color ColoreSfera
        {
            get { return coloreSfera; }
            set
            {
                coloreSfera = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreSfera"));
            }
        }

        /// <summary>
        /// Opacity has no initializer, so it starts at 0 until a caller sets it.
        /// </summary>
        private float opacity { get; set; }
        public float Opacity
        {
            get { return opacity; }
            set { opacity = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Opacity")); }
        }


        private Color coloreBoxView { get; set; }
        public Color ColoreBoxView
        {
            get { return coloreBoxView; }
            set { coloreBoxView = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreBoxView")); }
        }

        private bool isActive { get; set; }
        public bool IsActive
        {
            get => isActive;
            set { isActive = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive")); }
        }

        private bool isVisibleGiorno { get; set; }
        public bool IsVisibleGiorno
        {
            get { return isVisibleGiorno; }
            set { isVisibleGiorno = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleGiorno")); }
        }

        private string foto { get; set; }
        public string Foto
        {
            get { return foto; }
            set { foto = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Foto")); }
        }

        private bool isVisibleActivityIndicator { get; set; }
        public bool IsVisibleActivityIndicator
        {
            get { return isVisibleActivityIndicator; }
            set { isVisibleActivityIndicator = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleActivityIndicator")); }
        }

        /// <summary>
        /// Giorno and DescrizioneGiorno do not notify, so changes to them after binding are not
        /// seen by the view.
        /// </summary>
        public DateTime Giorno { get; set; }

        public string DescrizioneGiorno { get; set; }

        private int conteggio { get; set; }
        /// <summary>
        /// Conteggio starts at 0, and each assignment notifies, so a view showing it refreshes on
        /// every change, including repeats of the same number.
        /// </summary>
        public int Conteggio { get { return conteggio; } set { conteggio = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Conteggio")); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    [DebuggerDisplay("{Descrizione, nq}")]
    public class PostazionePrestazione : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public int ID_Postazione { get; set; }
        public int ID_Prestazione { get; set; }
        private bool attivo { get; set; }
        /// <summary>
        /// Attivo is the only notifying property on the link type, while the IDs and text fields
        /// stay as they were when bound.
        /// </summary>
        public bool Attivo { get { return attivo; }
            set { attivo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Attivo")); }
        }
        public string Postazione { get; set; }
        public string Prestazione { get; set; }
        public string Colore { get; set; }
        public string Descrizione { get; set; }
        public string Foto { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
