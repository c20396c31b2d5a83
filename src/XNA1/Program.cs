/*
 * Creates the form and the generator, links them both ways, shows the form, then calls the
 * generator's Run.
 */
using System;
using System.Windows.Forms;
using Ixvalin.Comm;
using Ixvalin.Mathematics;

namespace XNA1 {
	static class Program {
		/// <summary>
		/// Главная точка входа для приложения.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			MainForm MForm = new MainForm();
			ModelGenerator Game = new ModelGenerator(MForm);
			MForm.GamePointer = Game;
			MForm.Show();
			Game.Run();
		}
	}
}
