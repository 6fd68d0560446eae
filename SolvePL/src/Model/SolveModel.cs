/*
 * An internal model type whose only member is the PropertyChanged event that
 * INotifyPropertyChanged requires; nothing in it raises the event.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using SolveAPI.Entities;
using MiteVel.Utilities;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Logger;
using WelbeLio.PubSub;
using WelbeLio.Localization;
using SolveAPI;

namespace SolvePL.Model
{
    internal class SolveModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
