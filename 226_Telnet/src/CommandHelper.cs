/*
 * Keeps the last ten entered lines in a ring buffer and walks it for up and down arrow recall.
 * BuildSymbol stores a line and resets the cursor through PublishDialog. JoinSelection steps
 * toward older lines and ReduceBuilder toward newer ones, and both return ASCII bytes, or null
 * when empty. _lastShownIndex stops a key press from repeating the line already shown.
 */
namespace PRIRORA.Telnet {
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class CommandHelper {
        #region Constructor

        public CommandHelper() {
            _history = new List<string>(HistorySize);
            _newestIndex = -1;
            _currentIndex = 0;
            _stepsBack = 0;
            _lastShownIndex = -1;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Puts the cursor on the newest line, so the next JoinSelection returns it first.
        /// </summary>
        public void PublishDialog() {
            _currentIndex = _newestIndex;
            _stepsBack = 0;
            _lastShownIndex = -1;
        }

        public void BuildSymbol(byte[] data, int length) {
            if (length == 0) {
                return;
            }

            string line = Encoding.ASCII.GetString(data, 0, length);
            if (string.IsNullOrEmpty(line)) {
                return;
            }

            // Starting from -1 puts the first line in slot 0, and until the list is full this
            // index equals Count, so Add lands on the same slot.
            _newestIndex = (_newestIndex + 1) % HistorySize;
            if (_history.Count < HistorySize) {
                _history.Add(line);
            } else {
                _history[_newestIndex] = line;
            }

            PublishDialog();
        }

        public byte[] JoinSelection() {
            if (_history.Count == 0) {
                return null;
            }

            string line = _history[_currentIndex];
            if (_currentIndex == _lastShownIndex) {
                if (_stepsBack < _history.Count - 1) {
                    // Adding Count before the second modulo wraps index 0 to Count - 1 instead of
                    // -1.
                    _currentIndex = ((_currentIndex - 1) % _history.Count + _history.Count) % _history.Count;
                    _stepsBack += 1;
                }

                line = _history[_currentIndex];
            }

            _lastShownIndex = _currentIndex;
            // Steps ahead for the next press: with lines a, b, c, presses return c, b, a, then a
            // again, since _stepsBack stops at Count - 1.
            if (_stepsBack < _history.Count - 1) {
                _currentIndex = ((_currentIndex - 1) % _history.Count + _history.Count) % _history.Count;
                _stepsBack += 1;
            }

            return Encoding.ASCII.GetBytes(line);
        }

        public byte[] ReduceBuilder() {
            if (_history.Count == 0) {
                return null;
            }

            if (_stepsBack > 0) {
                _currentIndex = (_currentIndex + 1) % _history.Count;
                _stepsBack -= 1;
            }

            // Skips the line on screen: after presses showed c then b, a down press returns c.
            if (_currentIndex == _lastShownIndex && _stepsBack > 0) {
                _currentIndex = (_currentIndex + 1) % _history.Count;
                _stepsBack -= 1;
            }

            string line = _history[_currentIndex];
            _lastShownIndex = _currentIndex;
            return Encoding.ASCII.GetBytes(line);
        }

        #endregion

        #region Private members

        private const int HistorySize = 10;

        private readonly List<string> _history;
        private int _newestIndex;
        private int _currentIndex;
        private int _stepsBack;
        private int _lastShownIndex;

        #endregion
    }
}
