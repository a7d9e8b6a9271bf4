/*
 * Groups one date's available bands for a single station with view flags. The three IsVisible
 * flags are independent, and DataListaDisponibili stays null until assigned.
 */
using System;
using System.Collections.ObjectModel;


namespace ObneLin.Models
{
    public class DataPostazioneUnica
    {
        public DateTime Data { get; set; }
        
        public string DataDescrizione { get; set; }

        public string NomePostazione { get; set; }

        public bool IsVisibleNoDisponibilita { get; set; }

        public bool IsVisibleSeSiLibera { get; set; }

        public bool IsVisibleDataScrollView { get; set; }

        public ObservableCollection<FasciaConNPostazioni> DataListaDisponibili { get; set; }
    }
}
