using System.Windows;

namespace PetriNetSharp
{
    public partial class App : Application
    {
    }
}
