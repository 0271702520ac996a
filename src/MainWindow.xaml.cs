/*
 * Generates an RSA key pair on four background workers and encrypts or decrypts a user-chosen file
 * with it. Key creation runs in phases: each worker runs FindPrimes, which races the others
 * through shared flags to find two random primes, a prime of the form k·p+1 and a prime derived
 * from both. When every worker has finished, FindPrimes_completed stores that prime and either
 * starts a second prime round or switches the workers to FindKeys, which picks the exponents. The
 * sysMode setter drives Free and Busy, which the constructor's bindings use to enable the controls
 * and show the cancel button. Shared search state lives in fields written under locks on rsaOp and
 * PublicKey.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Numerics;
using Microsoft.Win32;

namespace WpfRSA
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		// Required to run in parallel when searching for primes and keys
		private const int parallelThreadNum = 4;

		// 2^-80 probability of failing the trial is acceptable (IACR formula)
		private const int millerRabinFactor = 40;

		private mode _sysMode;
		/// <summary>
		/// Each mode sets the status text and Free; only free resets ProgressValue to 0. Any other
		/// value leaves both unchanged but still raises the notification.
		/// </summary>
		private mode sysMode
		{
			get { return _sysMode; }
			set
			{
				_sysMode = value;
				switch (value)
				{
					case mode.free:
						StatusText = "Waiting for your input...";
						ProgressValue = 0;
						Free = true;
						break;

					case mode.key_searching:
						StatusText = "Creating key pair...";
						Free = false;
						break;

					case mode.encrypting:
						StatusText = "Encryption started...";
						Free = false;
						break;

					case mode.decrypting:
						StatusText = "Decryption started...";
						Free = false;
						break;

					default:
						break;
				}
				// StatusText is an auto-property with no notification of its own, so its change is
				// announced here for the bound status text block.
				OnPropertyChanged("StatusText");
			}
		}

		/// <summary>
		/// Bound to IsEnabled on every action button and the size combo box, so they all switch
		/// together. Setting it also flips Busy, so the cancel button is visible only while a job
		/// runs.
		/// </summary>
		public bool Free
		{
			get { return _Free; }
			set
			{
				_Free = value;
				if (value)
					Busy = Visibility.Hidden;
				else
					Busy = Visibility.Visible;
				OnPropertyChanged("Free");
			}
		}

		public Visibility Busy
		{
			get { return _Busy; }
			set
			{
				_Busy = value;
				OnPropertyChanged("Busy");
			}
		}
		/// <summary>
		/// Index into keySizeList, bound to the combo box. -1 means nothing is chosen, which
		/// ButtonCreateKeys_Click rejects; FindPrimes reads it to get the bit size.
		/// </summary>
		public int keySizeListSelectedIndex
		{
			get { return _keySizeListSelectedIndex; }
			set
			{
				_keySizeListSelectedIndex = value;
				OnPropertyChanged("keySizeListSelectedIndex");
			}
		}

		public string KeySize
		{
			get { return _KeySize; }
			set
			{
				_KeySize = value;
				OnPropertyChanged("KeySize");
			}
		}

		public string StatusText { get; set; }

		/// <summary>
		/// Key search adds increments here through FindPrimesKeysProgress, while encryption and
		/// decryption set an absolute percentage through EncDecProgress. Each round reports
		/// 5+5+10+10 = 30, and FindKeys reports 20+20, so two rounds plus the key step add up to
		/// 100 when each find is reported once.
		/// </summary>
		public int ProgressValue
		{
			get { return _ProgressValue; }
			set
			{
				_ProgressValue = value;
				OnPropertyChanged("ProgressValue");
			}
		}

		#region Variable initialization

		// Advanced variables
		private string _KeySize;
		private int _ProgressValue;
		private bool _Free;
		private Visibility _Busy;

		/// <summary>
		/// The same four workers serve both the prime and key phases; their DoWork and
		/// RunWorkerCompleted handlers are swapped between FindPrimes and FindKeys before each
		/// phase.
		/// </summary>
		private BackgroundWorker[] bgWorkers = new BackgroundWorker[parallelThreadNum];
		private BackgroundWorker bgEncrypt = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
		private BackgroundWorker bgDecrypt = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

		/// <summary>
		/// Also serves as the lock object guarding the prime-found flags in FindPrimes.
		/// </summary>
		private RSAOperations rsaOp = new RSAOperations();

		// Message of the exception that stopped the last encryption/decryption
		private string operationError;

		// Flags to determine when found/not
		private bool simplePrime1Found, simplePrime2Found, doublePrimeFound, strongPrimeFound, finalRound;
		/// <summary>
		/// Stops every FindKeys loop once one worker has set the keys; it is cleared in
		/// FindPrimes_completed before FindKeys starts.
		/// </summary>
		private bool encKeyFound;

		// Simple prime variables
		private BigInteger simplePrime1, simplePrime2;

		// Double prime
		private BigInteger doublePrime;

		// Strong prime
		private BigInteger strongPrime, strongPrimeFinal1, strongPrimeFinal2;

		/// <summary>
		/// Both key objects are bound to the key text boxes. PublicKey is also the lock object in
		/// FindKeys.
		/// </summary>
		public KeyClass PublicKey = new KeyClass(false);
		public KeyClass PrivateKey = new KeyClass(true);

		// Create dialog
		OpenFileDialog ofd = new OpenFileDialog();

		// Save dialog
		SaveFileDialog sfd = new SaveFileDialog();

		// Binary Formatter object
		BinaryFormatter binFormat = new BinaryFormatter();

		// List of available key sizes
		private int[] keySizeList = new int[] { 256 };

		private int _keySizeListSelectedIndex = -1;

		About aboutWindow = new About();
		#endregion

		#region Initialize Method
		/// <summary>
		/// The bindings read the values that sysMode = free has already set. ProgressChanged is
		/// attached to the workers only once here, while their work handlers are attached per phase
		/// in the click and completion handlers.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			sysMode = mode.free;

			rsaOp = new RSAOperations();

			// Setting bindings
			stattext.SetBinding(TextBlock.TextProperty, new Binding("StatusText") { Source = this });
			keysizeselection.SetBinding(ComboBox.SelectedIndexProperty, new Binding("keySizeListSelectedIndex") { Source = this });

			pubkeytext.SetBinding(TextBox.TextProperty, new Binding("KeyText") { Source = PublicKey, Mode = BindingMode.OneWay });
			prvkeytext.SetBinding(TextBox.TextProperty, new Binding("KeyText") { Source = PrivateKey, Mode = BindingMode.OneWay });

			pubkeysize.SetBinding(TextBlock.TextProperty, new Binding("KeySize") { Source = PublicKey, Mode = BindingMode.OneWay });
			prvkeysize.SetBinding(TextBlock.TextProperty, new Binding("KeySize") { Source = PrivateKey, Mode = BindingMode.OneWay });

			progressbar.SetBinding(ProgressBar.ValueProperty, new Binding("ProgressValue") { Source = this, Mode = BindingMode.OneWay });

			createkeys.SetBinding(Button.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });
			pubkeyload.SetBinding(Button.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });
			pubkeysave.SetBinding(Button.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });
			prvkeyload.SetBinding(Button.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });
			prvkeysave.SetBinding(Button.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });
			encstartbut.SetBinding(Button.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });
			decstartbut.SetBinding(Button.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });
			keysizeselection.SetBinding(ComboBox.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });
			clearpubkeybutton.SetBinding(Button.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });
			clearprvkeybutton.SetBinding(Button.IsEnabledProperty, new Binding("Free") { Source = this, Mode = BindingMode.OneWay });

			cancelbutton.SetBinding(Button.VisibilityProperty, new Binding("Busy") { Source = this, Mode = BindingMode.OneWay });
			keysizeselection.ItemsSource = keySizeList;

			// BackgroundWorkers preparing
			for (int i = 0; i < parallelThreadNum; i++)
			{
				// Cancellation support is needed because cancelbutton_Click calls CancelAsync, and
				// FindPrimes and FindKeys poll CancellationPending.
				bgWorkers[i] = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
				bgWorkers[i].ProgressChanged += new ProgressChangedEventHandler(FindPrimesKeysProgress);
			}

			// Background encryption/decryption setting
			bgEncrypt.DoWork += new DoWorkEventHandler(Encryption);
			// Encryption and decryption share one completion handler and one progress handler.
			bgEncrypt.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Operation_completed);
			bgEncrypt.ProgressChanged += new ProgressChangedEventHandler(EncDecProgress);

			bgDecrypt.DoWork += new DoWorkEventHandler(Decryption);
			bgDecrypt.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Operation_completed);
			bgDecrypt.ProgressChanged += new ProgressChangedEventHandler(EncDecProgress);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Shutdown ends the application even while other windows, such as the About window,
			// still exist.
			Application.Current.Shutdown();
		}
		#endregion

		#region Key Making
		/// <summary>
		/// finalRound = false marks the first of two prime rounds; each round yields one factor of
		/// the modulus.
		/// </summary>
		private void ButtonCreateKeys_Click(object sender, RoutedEventArgs e)
		{
			if (keySizeListSelectedIndex == -1)
			{
				MessageBox.Show("Please select the size of the key to be created!", "Error");
				return;
			}

			// Resetting flags and progress bar
			finalRound = false;
			sysMode = mode.key_searching;
			simplePrime1Found = simplePrime2Found = doublePrimeFound = strongPrimeFound = false;

			// Start the workers
			for (int i = 0; i < bgWorkers.Length; i++)
			{
				// Removing all four handlers first clears any FindKeys wiring left by an earlier
				// run and stops FindPrimes from being attached twice. Removing a handler that is
				// not attached has no effect.
				bgWorkers[i].DoWork -= new DoWorkEventHandler(FindKeys);
				bgWorkers[i].RunWorkerCompleted -= new RunWorkerCompletedEventHandler(FindKeys_completed);
				bgWorkers[i].DoWork -= new DoWorkEventHandler(FindPrimes);
				bgWorkers[i].RunWorkerCompleted -= new RunWorkerCompletedEventHandler(FindPrimes_completed);

				bgWorkers[i].DoWork += new DoWorkEventHandler(FindPrimes);
				bgWorkers[i].RunWorkerCompleted += new RunWorkerCompletedEventHandler(FindPrimes_completed);

				// The index is passed as the thread number, which offsets each worker's search
				// steps.
				bgWorkers[i].RunWorkerAsync(i);
			}
		}

		/// <summary>
		/// Uses n = p·q and totient (p−1)(q−1). For example, p=11 and q=13 give n=143 and totient
		/// 120. A random key of 7 has gcd 1 with 120, so it is accepted, and its inverse 103 (7·103
		/// = 721 = 6·120+1) becomes the private key.
		/// </summary>
		private void FindKeys(object sender, DoWorkEventArgs args)
		{
			// Thread objects
			BackgroundWorker bw = sender as BackgroundWorker;
			int threadNum = (int)args.Argument;

			// Additional variables
			BigInteger modulus = strongPrimeFinal1 * strongPrimeFinal2;
			BigInteger totient = (strongPrimeFinal1 - 1) * (strongPrimeFinal2 - 1);

			while (!bw.CancellationPending && !encKeyFound)
			{
				// Generate a random key
				BigInteger key = rsaOp.GetRandomSmallerThan(totient);

				// Check for GCD
				if (key.ToByteArray().Length < totient.ToByteArray().Length / 2 || BigInteger.GreatestCommonDivisor(totient, key) != 1)
					continue;

				lock (PublicKey)
				{
					// Checking again inside the lock lets only the first successful worker write
					// the keys; any later worker exits at the loop test.
					if (!encKeyFound)
					{
						encKeyFound = true;

						// Set the keys
						PublicKey.Key = key;
						PublicKey.Modulus = modulus;
						PrivateKey.Modulus = modulus;
						bw.ReportProgress(20);

						PrivateKey.Key = rsaOp.ModInverse(key, totient);
						bw.ReportProgress(20);
					}
				}
			}

			if (bw.CancellationPending)
				args.Cancel = true;
			return;
		}

		public void FindPrimesKeysProgress(object sender, ProgressChangedEventArgs e)
		{
			ProgressValue += e.ProgressPercentage;
		}
		public void EncDecProgress(object sender, ProgressChangedEventArgs e)
		{
			ProgressValue = e.ProgressPercentage;
		}

		/// <summary>
		/// Each worker raises this on completion; only when none still reports busy does the window
		/// return to free.
		/// </summary>
		public void FindKeys_completed(object sender, RunWorkerCompletedEventArgs args)
		{
			// If all the threads are finished

			bool busy = false;
			foreach (BackgroundWorker bgw in bgWorkers)
				if (bgw.IsBusy)
					busy = true;
			if (!busy)
				// Reset the key size fields and enable the button click again
				sysMode = mode.free;
		}

		/// <summary>
		/// For a 256-bit key, candidates fall strictly between sp = 2^128 and range = 2^129. Each
		/// is made odd and then stepped by 2 until Miller-Rabin passes. The first prime found
		/// across all workers becomes simplePrime1, and the next distinct one becomes simplePrime2.
		/// </summary>
		private void FindPrimes(object sender, DoWorkEventArgs args)
		{
			// Thread objects
			BackgroundWorker bw = sender as BackgroundWorker;
			int threadNum = (int)args.Argument;

			// Additional variables
			int totalIterations_step;
			// Workers 0 to 3 start at the multipliers 2, 4, 6 and 8 and each adds 8 on a failure.
			// Worker 0 therefore tries 2, 10, 18 and worker 1 tries 4, 12, 20, so together they
			// cover every even multiplier without overlap.
			totalIterations_step = 2 + threadNum * 2; // Each thread control wisely to guarantee all numbers are tested

			Random random = new Random();

			BigInteger range = BigInteger.Pow(2, keySizeList[keySizeListSelectedIndex] / 2 + 1);

			#region Simple Prime Finding
			BigInteger sp = BigInteger.Pow(2, keySizeList[keySizeListSelectedIndex] / 2);

			while (!bw.CancellationPending && (!simplePrime1Found || !simplePrime2Found))
			{
				BigInteger rand;
				do
				{
					rand = rsaOp.GetRandomSmallerThan(range);
				} while (rand <= sp || rand >= range || rand < 3);

				// An even candidate is bumped by one so that stepping by 2 stays on odd numbers;
				// it is still below range.
				if (rand.IsEven) rand++;

				// Keep on checking until a prime is found
				while (!bw.CancellationPending && (!simplePrime1Found || !simplePrime2Found))
				{
					if (rsaOp.MillerRabinTest(rand, millerRabinFactor))
					{
						// The flags are shared, so they are rechecked inside the lock. After the
						// first prime is taken, the break returns to the outer loop, which draws a
						// fresh random start for the second prime. A candidate equal to
						// simplePrime1 is skipped by 2.
						lock (rsaOp)
						{
							if (!simplePrime1Found)
							{
								simplePrime1Found = true;
								simplePrime1 = rand;
								bw.ReportProgress(5);
								break;
							}
							else if (simplePrime1 != rand)
							{
								simplePrime2Found = true;
								simplePrime2 = rand;
								bw.ReportProgress(5);
							}
							else
								rand += 2;
						}
					}
					else
						rand += 2;
				}
			}
			#endregion

			#region Safe Prime Finding
			BigInteger safePrime;

			while (!bw.CancellationPending && !doublePrimeFound)
			{
				// Tests k·simplePrime2 + 1 for an even k; for example, simplePrime2 = 11 and k = 2
				// give 23, which is prime.
				safePrime = simplePrime2 * totalIterations_step + 1;
				if (rsaOp.MillerRabinTest(safePrime, millerRabinFactor))
				{
					lock (rsaOp)
					{
						if (!doublePrimeFound)
						{
							doublePrimeFound = true;
							doublePrime = safePrime;
							bw.ReportProgress(10);
						}
					}
				}
				else
					totalIterations_step += 8; // One step before each thread to guarantee all numbers are tested
			}
			#endregion

			#region Strong Prime Finding
			// With s = simplePrime1 and r = doublePrime, Fermat's little theorem gives p ≡ 1 mod r
			// and p ≡ −1 mod s. For example, s=5 and r=7 give n=35, and 15 − 21 = −6; (35 − 6) mod
			// 35 = 29, where 29 mod 7 = 1 and 29 mod 5 = 4.
			if (!bw.CancellationPending)
			{
				totalIterations_step = 2 + threadNum * 2; // Each thread control wisely to guarantee all numbers are tested
				BigInteger n = doublePrime * simplePrime1;
				BigInteger implStrongPrimeCheck = ((BigInteger.ModPow(simplePrime1, doublePrime - 1, n)) - (BigInteger.ModPow(doublePrime, simplePrime1 - 1, n)));
				// Adding n before reducing keeps the result non-negative, since the difference can
				// be as low as −(n−1). ModPow with exponent 1 acts as a plain mod n.
				BigInteger p = BigInteger.ModPow(n + implStrongPrimeCheck, 1, n);
				// n is a product of odd primes and so is odd; adding it makes p odd while keeping
				// both congruences.
				if (p.IsEven) p = p + n; // Stepping to another primes
				while (!bw.CancellationPending && !strongPrimeFound)
				{
					if (rsaOp.MillerRabinTest(p, millerRabinFactor))
					{
						lock (rsaOp)
						{
							if (!strongPrimeFound)
							{
								strongPrimeFound = true;
								strongPrime = p;
								bw.ReportProgress(10);
							}
						}
					}
					else
						totalIterations_step += 8; // One step before each thread to guarantee all numbers are tested

					// Adding multiples of n keeps p ≡ 1 mod r and p ≡ −1 mod s for every
					// candidate.
					p = p + totalIterations_step * n;
				}
			}
			#endregion

			if (bw.CancellationPending)
				args.Cancel = true; // Set the cancel property
		}

		/// <summary>
		/// Only the last worker to finish acts. After the first round, it stores the first factor
		/// and restarts FindPrimes for the second. After the second round, it stores the second
		/// factor and rewires the workers to FindKeys. A cancellation instead returns the window to
		/// free.
		/// </summary>
		public void FindPrimes_completed(object sender, RunWorkerCompletedEventArgs args)
		{
			// If all the threads are finished
			bool busy = false;
			foreach (BackgroundWorker bgw in bgWorkers)
				if (bgw.IsBusy)
					busy = true;
			if (!busy)
			{
				if (!args.Cancelled)
				{
					if (finalRound)
					{
						strongPrimeFinal2 = strongPrime;
						encKeyFound = false;

						for (int i = 0; i < bgWorkers.Length; i++)
						{
							bgWorkers[i].DoWork -= new DoWorkEventHandler(FindKeys);
							bgWorkers[i].RunWorkerCompleted -= new RunWorkerCompletedEventHandler(FindKeys_completed);
							bgWorkers[i].DoWork -= new DoWorkEventHandler(FindPrimes);
							bgWorkers[i].RunWorkerCompleted -= new RunWorkerCompletedEventHandler(FindPrimes_completed);

							bgWorkers[i].DoWork += new DoWorkEventHandler(FindKeys);
							bgWorkers[i].RunWorkerCompleted += new RunWorkerCompletedEventHandler(FindKeys_completed);

							bgWorkers[i].RunWorkerAsync(i);
						}
					}
					else
					{
						strongPrimeFinal1 = strongPrime;
						finalRound = true;

						simplePrime1Found = simplePrime2Found = doublePrimeFound = strongPrimeFound = false;

						for (int i = 0; i < bgWorkers.Length; i++)
						{
							// The workers still have FindPrimes attached from the click handler,
							// so they are restarted without rewiring.
							bgWorkers[i].RunWorkerAsync(i);
						}
					}
				}
				else
					sysMode = mode.free;
			}
		}
		#endregion

		#region Encryption/Decryption operations
		/// <summary>
		/// Runs on a worker thread with the paths chosen in the dialogs before it started. Any
		/// exception becomes a cancellation, and its message is kept in operationError for
		/// Operation_completed to show.
		/// </summary>
		private void Encryption(object sender, DoWorkEventArgs args)
		{
			try
			{
				rsaOp.FileEncrypt(sender as BackgroundWorker, new FileInfo(ofd.FileName), new FileInfo(sfd.FileName), PublicKey, PrivateKey);
			}
			catch (Exception x)
			{
				args.Cancel = true;
				operationError = x.Message;
			}
		}

		/// <summary>
		/// Runs on the UI thread and returns to free whether the operation succeeded or was
		/// cancelled.
		/// </summary>
		public void Operation_completed(object sender, RunWorkerCompletedEventArgs args)
		{
			if (args.Cancelled) MessageBox.Show("Operation cancelled: " + operationError, "Error");
			sysMode = mode.free;
		}

		private void Decryption(object sender, DoWorkEventArgs args)
		{
			try
			{
				rsaOp.FileDecrypt(sender as BackgroundWorker, new FileInfo(ofd.FileName), new FileInfo(sfd.FileName), PrivateKey);
			}
			catch (Exception x)
			{
				args.Cancel = true;
				operationError = x.Message;
			}
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			// Copying the event into a local makes the null check and the call use the same
			// delegate.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(name));
		}
		#endregion

		#region EncDec button click
		/// <summary>
		/// Both start buttons share this handler, and sender decides which operation runs. Each
		/// operation needs its key to be set. Cancelling either file dialog returns without
		/// starting anything.
		/// </summary>
		private void ButtonEncDec_Click(object sender, RoutedEventArgs e)
		{
			if (sender == encstartbut)
			{
				if (!PublicKey.IsEmpty)
				{
					// Set open file dialog properties
					ofd.FileName = string.Empty;
					ofd.Filter = "(.*)|*.*";
					ofd.Title = "Select File To Be Encrypted";

					if (ofd.ShowDialog() == true)
					{
						sfd.FileName = string.Empty;
						sfd.DefaultExt = ".ecr";
						sfd.Filter = "RSA-Crypt documents (.ecr)|*.ecr";
						sfd.Title = "Select Output File Name";

						if (sfd.ShowDialog() == true)
						{
							// The mode is set before the worker starts, so the controls are
							// disabled and the cancel button shows as soon as the job begins.
							sysMode = mode.encrypting;

							bgEncrypt.RunWorkerAsync();
						}
					}
				}
				else
					MessageBox.Show("Public Key not set!", "Error");
			}
			else
			{
				if (!PrivateKey.IsEmpty)
				{
					// Set open file dialog properties
					ofd.FileName = string.Empty;
					ofd.Filter = "RSA-Crypt documents (.ecr)|*.ecr";
					ofd.Title = "Select File To Be Decrypted";

					if (ofd.ShowDialog() == true)
					{
						sfd.FileName = string.Empty;
						sfd.DefaultExt = string.Empty;
						sfd.Filter = "(.*)|*.*";
						sfd.Title = "Select Output File Name";

						if (sfd.ShowDialog() == true)
						{
							sysMode = mode.decrypting;

							bgDecrypt.RunWorkerAsync();
						}
					}
				}
				else
					MessageBox.Show("Private Key not set!", "Error");
			}

		}
		#endregion

		#region Key Save and Load
		private void ButtonKeySave_Click(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("Not available in demo version!");
		}

		private void ButtonKeyLoad_Click(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("Not available in demo version!");
		}
		#endregion

		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			aboutWindow.ShowDialog();
		}

		private void ButtonClear_Click(object sender, RoutedEventArgs e)
		{
			// Both clear buttons share this handler; any sender other than clearpubkeybutton
			// clears the private key.
			if (sender == clearpubkeybutton)
				PublicKey.Clear();
			else
				PrivateKey.Clear();
		}

		// Stop process if required
		private void cancelbutton_Click(object sender, RoutedEventArgs e)
		{
			Button but = sender as Button;
			// Disabling the button stops a second press while the workers wind down. They only
			// stop at their next CancellationPending check.
			but.IsEnabled = false;
			if (sysMode == mode.key_searching)
				for (int i = 0; i < parallelThreadNum; i++)
					bgWorkers[i].CancelAsync();
			else if (sysMode == mode.encrypting)
				bgEncrypt.CancelAsync();
			else if (sysMode == mode.decrypting)
				bgDecrypt.CancelAsync();
		}

		private void cancelbutton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Button but = sender as Button;
			// The cancel button becomes visible again at the next busy phase, and re-enabling it
			// here undoes the disable from cancelbutton_Click.
			if ((bool)e.NewValue == true)
				but.IsEnabled = true;
		}
	}
}
