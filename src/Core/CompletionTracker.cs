namespace RentaVex.Core
{
    // Avisa só na passagem de incompleto para completo; a primeira observação
    // depois de um Reset nunca avisa.
    public sealed class CompletionTracker
    {
        /// <summary>
        /// _seen blocks a notice on the first observation, so a state loaded already complete never
        /// fires.
        /// </summary>
        private bool _seen;
        private bool _wasComplete;

        public void Reset()
        {
            _seen = false;
            _wasComplete = false;
        }

        public bool Observe(int collected, int total)
        {
            // A total of zero never counts as complete.
            bool complete = total > 0 && collected >= total;
            bool justCompleted = _seen && !_wasComplete && complete;
            _seen = true;
            _wasComplete = complete;
            return justCompleted;
        }
    }
}
