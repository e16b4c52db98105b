namespace InterfaceWAdvanced
{
    partial class frmLogin
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtUsuario = new System.Windows.Forms.TextBox();
            this.txtClave = new System.Windows.Forms.TextBox();
            this.btIniciarSecion = new System.Windows.Forms.Button();
            this.pbUsuarioIncorrecto = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbUsuarioIncorrecto)).BeginInit();
            this.SuspendLayout();
            // 
            // txtUsuario
            // 
            this.txtUsuario.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtUsuario.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUsuario.Location = new System.Drawing.Point(132, 348);
            this.txtUsuario.Name = "txtUsuario";
            this.txtUsuario.Size = new System.Drawing.Size(243, 19);
            this.txtUsuario.TabIndex = 0;
            // 
            // txtClave
            // 
            this.txtClave.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtClave.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtClave.Location = new System.Drawing.Point(132, 396);
            this.txtClave.Name = "txtClave";
            this.txtClave.PasswordChar = '*';
            this.txtClave.Size = new System.Drawing.Size(243, 19);
            this.txtClave.TabIndex = 1;
            // 
            // btIniciarSecion
            // 
            this.btIniciarSecion.AutoSize = true;
            this.btIniciarSecion.BackgroundImage = global::InterfaceWAdvanced.Properties.Resources.boton1;
            this.btIniciarSecion.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btIniciarSecion.Location = new System.Drawing.Point(178, 435);
            this.btIniciarSecion.Name = "btIniciarSecion";
            this.btIniciarSecion.Size = new System.Drawing.Size(137, 47);
            this.btIniciarSecion.TabIndex = 2;
            this.btIniciarSecion.UseVisualStyleBackColor = false;
            this.btIniciarSecion.Click += new System.EventHandler(this.btIniciarSecion_Click);
            // 
            // pbUsuarioIncorrecto
            // 
            this.pbUsuarioIncorrecto.Image = global::InterfaceWAdvanced.Properties.Resources.usuarioonco;
            this.pbUsuarioIncorrecto.Location = new System.Drawing.Point(25, 488);
            this.pbUsuarioIncorrecto.Name = "pbUsuarioIncorrecto";
            this.pbUsuarioIncorrecto.Size = new System.Drawing.Size(465, 66);
            this.pbUsuarioIncorrecto.TabIndex = 3;
            this.pbUsuarioIncorrecto.TabStop = false;
            this.pbUsuarioIncorrecto.Visible = false;
            // 
            // frmLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::InterfaceWAdvanced.Properties.Resources.loginwt;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(502, 595);
            this.Controls.Add(this.pbUsuarioIncorrecto);
            this.Controls.Add(this.btIniciarSecion);
            this.Controls.Add(this.txtClave);
            this.Controls.Add(this.txtUsuario);
            this.DoubleBuffered = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLogin";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)(this.pbUsuarioIncorrecto)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtUsuario;
        private System.Windows.Forms.TextBox txtClave;
        private System.Windows.Forms.Button btIniciarSecion;
        private System.Windows.Forms.PictureBox pbUsuarioIncorrecto;
    }
}
