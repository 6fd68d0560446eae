using System.ComponentModel.Composition;
using System.Management;
using System.Xml.Serialization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Contracts
{
    /// <summary>
    /// Collects symptoms and persists them under a diagnostic name.
    /// </summary>
    public interface ISymptomsBuilder
    {
        string Symptoms { get; }

        void PersistSymptoms(string diagnosticName);

        void PersistSingleSymptom(string symptom, string diagnosticName);

        void AddSymptom(string symptom);
    }
}
